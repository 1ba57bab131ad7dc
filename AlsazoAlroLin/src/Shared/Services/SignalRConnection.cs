/*
 * Keeps one SignalR hub connection alive for callers and rebuilds it when it is missing or drops.
 * Connect and Invoke go through EnsureConnected, which either reports an existing live connection
 * or joins a single shared reconnect attempt. That attempt runs ReConnectUnsafe through
 * Utils.Retry, then on failure tears down, can alert the user and, if auto-reconnect is on, arms a
 * 15-second timer. All shared fields are guarded by _locker, and _disposed stops new attempts
 * after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.AspNet.SignalR.Client;
using Alsazo.AlroLin.Shared.Utils;

namespace Alsazo.AlroLin.Shared.Services
{
	public class SignalRConnection : IDisposable
	{
		private readonly string _url;
		private readonly string _hub;
		private readonly Func<Task> _alertUserOnDisconnect;
		private readonly Func<IHubProxy, IEnumerable<IDisposable>> _onAttachListeners;
		private readonly Func<IHubProxy, Task> _onHubConnectionStarted;

		bool _disposed;
		private readonly bool _useAutoReconnect;
		readonly INetworkReachability _network;

		HubConnection _hubConnection;
		IHubProxy _slideHub;
		List<IDisposable> _listeners = new List<IDisposable>();

		System.Timers.Timer _reconnectTimer;
		readonly object _locker = new object();

		public SignalRConnection(string url, string hub, INetworkReachability network, Func<Task> alertUserOnDisconnect, Func<IHubProxy, IEnumerable<IDisposable>> onAttachListeners, Func<IHubProxy, Task> onHubConnectionStarted, bool useAutoReconnect)
		{
			this._url = url;
			this._hub = hub;
			_network = network;
			_alertUserOnDisconnect = alertUserOnDisconnect;
			_onAttachListeners = onAttachListeners;
			_onHubConnectionStarted = onHubConnectionStarted;
			_useAutoReconnect = useAutoReconnect;
		}

		/// <summary>
		/// Clears _disposed so the instance can be connected again after Dispose.
		/// </summary>
		public Task<bool> Connect()
		{
			_disposed = false;
			return EnsureConnected ();
		}

		/// <summary>
		/// The in-flight reconnect shared by concurrent EnsureConnected callers; null when none is
		/// running.
		/// </summary>
		Task<bool> _currentReconnectTask;

		async Task<bool> EnsureConnected(bool talkToUserIfFails = true)
		{
			Task<bool> reconnectTask;

			lock (_locker) {
				if (_hubConnection != null) {
					try {
						if (_hubConnection.State == Microsoft.AspNet.SignalR.Client.ConnectionState.Connected) {
							return true;
						}
					} catch {
						// does _hubConnection exist and is it not disposed? Can throw "already disposed".
						// We'll go on to reconnect
					}
				}

				// if we don't have a connection possibility, let's establish a connection or wait for the last attempt to finish
				reconnectTask = _currentReconnectTask ?? (_currentReconnectTask = ReConnect(talkToUserIfFails));
			}

			try {
				return await reconnectTask;
			} finally {
				// Cleared after the await so the next failure starts a fresh attempt rather than
				// returning this finished result.
				lock (_locker) {
					_currentReconnectTask = null;
				}
			}
		}

		async Task<bool> ReConnect(bool talkToUserIfFails = true)
		{
			var connected = await Utils.Retry.TimesUntilTrue(3, ReConnectUnsafe, false, 200);
			if (connected)
				return true;
			
			lock (_locker) {
				Disconnect ();
			}

			if (talkToUserIfFails) {
				await _alertUserOnDisconnect ();
			}

			lock (_locker) {
				if (!_disposed && _useAutoReconnect) {
					// The interval is in milliseconds, so this is 15 seconds.
					_reconnectTimer = _reconnectTimer ?? new Timer (15000);
					// Removing the handler before adding it keeps a reused timer from calling it
					// twice.
					_reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
					_reconnectTimer.Elapsed += OnReconnectTimerElapsed;
					_reconnectTimer.Start ();
				}
			}

			return false;
		}

		void OnReconnectTimerElapsed(object sender, ElapsedEventArgs e)
		{
			lock (_locker) {
				// The timer only restarts if this attempt fails again, since ReConnect calls Start
				// after each failure.
				_reconnectTimer?.Stop ();
				if (!_disposed) {
					// The attempt passes false, so background retries never alert the user, and it
					// is not awaited.
					EnsureConnected (false);
				}
			}
		}

		async Task<bool> ReConnectUnsafe()
		{
			if (!_network.IsInternetReachable)
				return false;

			HubConnection hubConnection;
			IHubProxy slideHub;
			lock (_locker) {
				if (_disposed)
					return false;
				Disconnect ();
				try {
					// Handlers and listeners are attached before Start so no early hub message is
					// missed.
					hubConnection = _hubConnection = new HubConnection (_url);
					_hubConnection.StateChanged += _hubConnection_StateChanged;
					IConnection connection = _hubConnection;
					connection.KeepAliveData = new KeepAliveData (TimeSpan.FromSeconds (1.5), TimeSpan.FromSeconds (10), TimeSpan.FromSeconds (5));
					slideHub = _slideHub = _hubConnection.CreateHubProxy (this._hub);
					_listeners = _onAttachListeners (_slideHub).ToList ();
				} catch {
					return false;
				}
			}

			// Start and the started callback run outside the lock on the locals from this attempt,
			// even if the fields are replaced meanwhile.
			try {
				await hubConnection.Start ();

				await _onHubConnectionStarted (slideHub);
					
				return hubConnection.State == Microsoft.AspNet.SignalR.Client
				.ConnectionState.Connected;
			} catch (Exception) {
				return false;
			}
		}

		async void _hubConnection_StateChanged(StateChange change)
		{
			if (change.NewState == Microsoft.AspNet.SignalR.Client.ConnectionState.Disconnected) {
				// the connection was closed, most likely by a server-side configuration error
				await Task.Delay (1000);
				// This path passes the default true, so a failed recovery alerts the user.
				await EnsureConnected ();
			}
		}

		public async Task Invoke(string method, params object[] args)
		{
			if (!await EnsureConnected ())
				throw new Exception ($"Could not connect to hub {_hub}");
			await _slideHub.Invoke (method, args);
		}

		public void Dispose()
		{
			lock (_locker) {
				_disposed = true;
				Disconnect ();
				_reconnectTimer?.Dispose ();
				_reconnectTimer = null;
			}
		}

		void Disconnect()
		{
			try {
				if (_hubConnection != null) {
					// Unsubscribed first so later state changes of this old connection no longer
					// start a reconnect.
					_hubConnection.StateChanged -= _hubConnection_StateChanged;
					_hubConnection.Dispose ();
					_hubConnection = null;
				}

				if (_listeners != null) {
					foreach (var d in _listeners) {
						d.Dispose ();
					}
					// Set to null; ReConnectUnsafe builds a new list on the next attempt.
					_listeners = null;
				}

				_slideHub = null;
			} catch {
			}
		}
	}
}

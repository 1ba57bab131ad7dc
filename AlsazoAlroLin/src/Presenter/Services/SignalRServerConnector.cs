/*
 * Sends slide and slide-content changes to a SignalR hub named SlideHub at the configured URL. The
 * constructor builds the connection and starts connecting without waiting for the result. Each
 * Send invokes a hub method named after the type of change it carries, and Dispose releases the
 * connection.
 */
using System;
using System.Linq;
using Alsazo.AlroLin.Shared.Services;
using Alsazo.AlroLin.Server.Model;
using System.Threading.Tasks;

namespace Alsazo.AlroLin.Presenter.Services
{
    public class SignalRServerConnector : ISendTheCurrentSlide, IDisposable
    {
        private readonly SignalRConnection _connection;

        public SignalRServerConnector(ISignalRServerConnectorConfiguration configuration, INetworkReachability network)
        {
            _connection = new SignalRConnection(configuration.Url, "SlideHub", network,
                () => Task.FromResult(1),
                h => Enumerable.Empty<IDisposable>(),
                h => Task.FromResult(1),
                false
                );
            Connect();
        }

        private async void Connect()
        {
            try
            {
                // Exceptions from the connect attempt are caught and dropped, so they never reach
                // the constructor.
                await _connection.Connect();
            }
            catch (Exception)
            {
            }
        }

        public async Task Send(SlideChange slideChange)
        {
            await _connection.Invoke("SlideChange", slideChange);
        }

        public async Task Send(SlideContentChange slideContentChange)
        {
            await _connection.Invoke("SlideContentChange", slideContentChange);
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}

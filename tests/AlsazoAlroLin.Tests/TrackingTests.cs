/*
 * Checks tracking against three receivers: a recording IDiagnosticsTracking, a local HttpListener
 * and Parse Server. It traces a Track helper to the one event it sends, a Parse error report to
 * the trimmed dimensions it posts, and anonymous sign-up to the user record it stores. ParseClient
 * settings are global, so the report test points them at its own listener and must call
 * ParseServer.Connect afterwards for later tests to reach Parse Server again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Alsazo.AlroLin.Presenter.Services;
using Alsazo.AlroLin.Shared.Services;
using Newtonsoft.Json.Linq;
using Parse;
using Xunit;

namespace Alsazo.AlroLin.Tests
{
    /// <summary>
    /// Places the class in the ParseServer collection, whose tests xUnit runs one after another.
    /// </summary>
    [Collection(ParseServer.Collection)]
    public class TrackingTests
    {
        /// <summary>
        /// Keeps each TrackEvent call as its event name and dimension array, in call order.
        /// </summary>
        private class RecordingTracking : IDiagnosticsTracking
        {
            public readonly List<KeyValuePair<string, KeyValuePair<string, string>[]>> Events =
                new List<KeyValuePair<string, KeyValuePair<string, string>[]>>();

            public async Task TrackEvent(string eventName, params KeyValuePair<string, string>[] dimensions)
            {
                Events.Add(new KeyValuePair<string, KeyValuePair<string, string>[]>(eventName, dimensions));
                // A repeated call gets a task that never ends, so a resend shows as a second event
                // instead of running on.
                if (Events.Count > 1)
                {
                    await new TaskCompletionSource<bool>().Task;
                }
                // Makes even the first call complete asynchronously, as a real network send would.
                await Task.Yield();
            }

            /// <summary>
            /// Only TrackEvent is expected here. Any other member fails the test with
            /// NotSupportedException.
            /// </summary>
            public Task Report(Exception ex, string context) => throw new NotSupportedException();
            public Task TrackAppOpened() => throw new NotSupportedException();
            public Task ReportUpload(Exception ex, string presentationCode, string slideId, int slideIndex) => throw new NotSupportedException();
        }

        [Fact]
        public async Task Log_SendsOnceWithTheAddinVersion_AndABlankValueAsEmpty()
        {
            var recording = new RecordingTracking();
            // Track.Tracking is static, so this swap affects every later use of Track in the
            // process.
            Track.Tracking = recording;

            Task logged = Track.BeginningUploadCodeCreated("pub1", "");
            // Awaiting logged directly would hang if it resent, so the wait is capped at two
            // seconds.
            await Task.WhenAny(logged, Task.Delay(2000));

            // Exactly one event: a retried send would have added a second.
            var sent = Assert.Single(recording.Events);
            Assert.True(logged.IsCompleted);
            Assert.Equal("Addin.Upload.Begin.CodeCreated", sent.Key);
            // The given dimensions come first in their order, a blank value is sent as "<empty>",
            // and the add-in's assembly version is appended last.
            Assert.Equal(new[]
            {
                new KeyValuePair<string, string>("id", "pub1"),
                new KeyValuePair<string, string>("code", "<empty>"),
                new KeyValuePair<string, string>("Addin.Version", typeof(Track).Assembly.GetName().Version.ToString()),
            }, sent.Value);
        }

        [Fact]
        public async Task ParseReport_CutsMessageAndStackTraceTo40Characters()
        {
            // Parse Server keeps no events, so a local listener takes the request in its place.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            // Starting on port 0 reserves a free port number, and stopping right after frees it
            // for the HttpListener.
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/parse/");
            listener.Start();
            try
            {
                // Points ParseClient's global configuration at the listener. The finally block
                // restores it.
                ParseClient.Initialize(new ParseClient.Configuration { ApplicationId = ParseServer.AppId, Server = $"http://127.0.0.1:{port}/parse" });
                Exception error;
                // Throwing and catching gives the exception a real StackTrace, which a new
                // exception that was never thrown lacks.
                try
                {
                    throw new InvalidOperationException(new string('m', 50));
                }
                catch (Exception e)
                {
                    error = e;
                }

                Task reported = new ParseTracking(new NetworkReachability("127.0.0.1")).Report(error, "Publishing");
                Task<HttpListenerContext> received = listener.GetContextAsync();
                // Fails if no request reached the listener within five seconds.
                Assert.True(await Task.WhenAny(received, Task.Delay(5000)) == received, "No event was sent");
                HttpListenerContext context = await received;
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Answers with an empty JSON object so the report call can finish. reported is
                // awaited only after this reply.
                context.Response.Close(Encoding.UTF8.GetBytes("{}"), false);
                await reported;

                Assert.Equal("/parse/events/Exception", context.Request.Url.AbsolutePath);
                // The 50-character message is cut to 40 characters, the stack trace to its first
                // 40, and the type is sent under its short name.
                Assert.Equal(new Dictionary<string, string>
                {
                    ["ExceptionType"] = "InvalidOperationException",
                    ["Message"] = new string('m', 40),
                    ["StackTrace"] = error.StackTrace.Substring(0, 40),
                    ["Context"] = "Publishing",
                }, JObject.Parse(body)["dimensions"].ToObject<Dictionary<string, string>>());
            }
            finally
            {
                listener.Stop();
                // Runs even when an assertion fails, so ParseClient never stays pointed at the
                // stopped listener.
                ParseServer.Connect();
            }
        }

        [Fact]
        public async Task CreateAnonymousIfNeeded_SignsUpAUserOnlyWhenNoneExists()
        {
            var users = new ParseUserService(new NetworkReachability("127.0.0.1"));

            Task<bool> created = users.CreateAnonymousIfNeeded();
            // Capped at ten seconds, so a hung sign-up fails the test instead of stalling the run.
            Assert.True(await Task.WhenAny(created, Task.Delay(10000)) == created, "CreateAnonymousIfNeeded did not end within 10 s");

            Assert.True(await created);
            // Reads the stored user back through ParseServer.Master to compare its username with
            // the current user's name.
            JObject stored = await ParseServer.Master(System.Net.Http.HttpMethod.Get, "users/" + users.Current.Id);
            Assert.Equal(users.Current.Name, (string)stored["username"]);
            // The second call finds the current user and creates none, so it returns false.
            Assert.False(await users.CreateAnonymousIfNeeded());
        }
    }
}

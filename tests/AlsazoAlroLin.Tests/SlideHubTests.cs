/*
 * Sends slide messages through a real SignalRServerConnector, then reads the hub's recorded call
 * list over HTTP to check that each payload arrived intact. Each test tags its message with a
 * fresh Guid code, so calls left by earlier runs never match. A connector pointed at a port with
 * nothing listening checks that Send fails within ten seconds instead of hanging.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Alsazo.AlroLin.Presenter.Services;
using Alsazo.AlroLin.Server.Model;
using Alsazo.AlroLin.Shared.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Alsazo.AlroLin.Tests
{
    /// <summary>
    /// Live slide sync through the connector as the add-in builds it; needs the SlideHub stand-in
    /// (stubs/SlideHub) running at ALROLIN_HUB_URL, default http://127.0.0.1:8087/.
    /// </summary>
    public class SlideHubTests
    {
        private static readonly string HubUrl = Environment.GetEnvironmentVariable("ALROLIN_HUB_URL") ?? "http://127.0.0.1:8087/";

        private static SignalRServerConnector CreateConnector(string url)
        {
            return new SignalRServerConnector(new SignalRServerConnectorConfiguration(url), new NetworkReachability("127.0.0.1"));
        }

        /// <summary>
        /// A local port that nothing listens on.
        /// </summary>
        internal static int ClosedPort()
        {
            // Port 0 lets the operating system pick a free port. Stopping the listener right away
            // leaves that port with no listener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Downloads the hub's whole call list and picks out the one call with this method and
        /// presentation code.
        /// </summary>
        private static JToken ReceivedCall(string method, string presentationCode)
        {
            using (var client = new WebClient())
            {
                // The leading slash in "/calls" replaces any path in HubUrl, so the list is read
                // from the host root.
                var calls = JArray.Parse(client.DownloadString(new Uri(new Uri(HubUrl), "/calls")));
                // Single throws unless exactly one call matches, so a lost or duplicated send
                // fails the test.
                return calls.Single(c => (string)c["Method"] == method && (string)c["Args"][0]["PresentationCode"] == presentationCode);
            }
        }

        [Fact]
        public async Task SlideChangeReachesTheHub()
        {
            var code = Guid.NewGuid().ToString("N");
            // Send is awaited before the connector is disposed, and the call list is read only
            // after disposal.
            using (var connector = CreateConnector(HubUrl))
            {
                await connector.Send(new SlideChange { PresentationCode = code, FromSlide = 2, ToSlide = 3 });
            }

            var call = ReceivedCall("SlideChange", code);
            // The call must have been recorded under the hub name "SlideHub".
            Assert.Equal("SlideHub", (string)call["Hub"]);
            Assert.Equal(2, (int)call["Args"][0]["FromSlide"]);
            Assert.Equal(3, (int)call["Args"][0]["ToSlide"]);
        }

        [Fact]
        public async Task SlideContentChangeReachesTheHub()
        {
            var code = Guid.NewGuid().ToString("N");
            using (var connector = CreateConnector(HubUrl))
            {
                await connector.Send(new SlideContentChange { PresentationCode = code, SlideId = "slide-7" });
            }

            Assert.Equal("slide-7", (string)ReceivedCall("SlideContentChange", code)["Args"][0]["SlideId"]);
        }

        [Fact]
        public async Task SendWithoutHubFails()
        {
            using (var connector = CreateConnector("http://127.0.0.1:" + ClosedPort() + "/"))
            {
                var send = connector.Send(new SlideChange { PresentationCode = "offline", FromSlide = 0, ToSlide = 1 });
                // WhenAny returns whichever task finished first. Same fails if the ten-second
                // delay won, which means Send hung.
                Assert.Same(send, await Task.WhenAny(send, Task.Delay(TimeSpan.FromSeconds(10))));
                // ThrowsAnyAsync accepts any exception type, so the test does not depend on which
                // kind the connector raises.
                await Assert.ThrowsAnyAsync<Exception>(() => send);
            }
        }
    }
}

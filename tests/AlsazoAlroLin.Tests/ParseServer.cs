/*
 * Test support for a live Parse Server, shared by the tests in the "Parse server" collection.
 * xunit builds one ParseServer for that collection, and its constructor points the static
 * ParseClient at the configured server. Tests that need rows the connector only reads, or that
 * inspect stored rows directly, call Master. Master sends raw REST requests with the master key
 * and fails the test on any non-success answer. Pointer builds the JSON for a pointer to put in
 * those bodies, and Download fetches a stored file's bytes.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parse;
using Xunit;

namespace Alsazo.AlroLin.Tests
{
    /// <summary>
    /// The running Parse Server the tests talk to: the client is set up once for the collection,
    /// and rows the add-in only reads are written with the master key.
    /// </summary>
    public class ParseServer
    {
        public const string Collection = "Parse server";
        public static readonly string Url = Environment.GetEnvironmentVariable("ALROLIN_PARSE_SERVER") ?? "http://127.0.0.1:1337/parse/";
        public static readonly string AppId = Environment.GetEnvironmentVariable("ALROLIN_PARSE_APP_ID") ?? "alrolin";
        private static readonly HttpClient Http = new HttpClient();

        public ParseServer()
        {
            Connect();
        }

        public static void Connect()
        {
            ParseClient.Initialize(new ParseClient.Configuration { ApplicationId = AppId, Server = Url });
        }

        public static async Task<JObject> Master(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, Url.TrimEnd('/') + "/" + path);
            request.Headers.Add("X-Parse-Application-Id", AppId);
            request.Headers.Add("X-Parse-Master-Key", "alrolin-master-key");
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            HttpResponseMessage response = await Http.SendAsync(request);
            string text = await response.Content.ReadAsStringAsync();
            // The response body is the assertion message, so a refused request fails the test and
            // shows the server's own error text.
            Assert.True(response.IsSuccessStatusCode, text);
            return JObject.Parse(text);
        }

        /// <summary>
        /// The anonymous object serializes to {"__type":"Pointer","className":…,"objectId":…},
        /// which is how the REST API writes a pointer inside a body sent through Master.
        /// </summary>
        public static object Pointer(string className, string objectId) => new { __type = "Pointer", className, objectId };

        public static Task<byte[]> Download(string url) => Http.GetByteArrayAsync(url);
    }

    /// <summary>
    /// All test classes marked [Collection(ParseServer.Collection)] share the single ParseServer
    /// instance that xunit creates, and they do not run in parallel with each other.
    /// </summary>
    [CollectionDefinition(ParseServer.Collection)]
    public class ParseServerCollection : ICollectionFixture<ParseServer>
    {
    }
}

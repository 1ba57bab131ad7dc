// Stand-in for the Parse .NET SDK's client set-up (the SDK is not served here): it keeps the
// application id and server address, sends each request to Parse Server's REST API and turns
// values into Parse's JSON encoding (pointers, dates, files) and back.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Parse
{
    public static class ParseClient
    {
        public struct Configuration
        {
            public string ApplicationId { get; set; }
            public string Server { get; set; }
        }

        private static readonly HttpClient Http = new HttpClient();
        private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        private static Configuration _configuration;

        public static void Initialize(Configuration configuration)
        {
            if (!configuration.Server.EndsWith("/"))
            {
                configuration.Server += "/";
            }
            _configuration = configuration;
        }

        internal static Task<JObject> RequestAsync(HttpMethod method, string path, JToken body = null)
        {
            var content = body == null ? null : new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
            return RequestAsync(method, path, content);
        }

        /// <summary>
        /// Sends one request under the application id (and the current user's session) and returns
        /// the answer; an error answer becomes a ParseException with the server's message.
        /// </summary>
        internal static async Task<JObject> RequestAsync(HttpMethod method, string path, HttpContent content)
        {
            var request = new HttpRequestMessage(method, new Uri(new Uri(_configuration.Server), path)) { Content = content };
            request.Headers.Add("X-Parse-Application-Id", _configuration.ApplicationId);
            string sessionToken = ParseUser.CurrentUser?.SessionToken;
            if (sessionToken != null)
            {
                request.Headers.Add("X-Parse-Session-Token", sessionToken);
            }
            using (HttpResponseMessage response = await Http.SendAsync(request).ConfigureAwait(false))
            {
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                JObject json = string.IsNullOrEmpty(text) ? new JObject() : JsonConvert.DeserializeObject<JObject>(text, ReadSettings);
                if (!response.IsSuccessStatusCode)
                {
                    // The server's numeric error code is dropped here: this stub's ParseException
                    // carries only a message, while the SDK's ParseException also exposes that
                    // code as its Code property.
                    throw new ParseException((string)json["error"] ?? response.ReasonPhrase);
                }
                return json;
            }
        }

        internal static JToken Encode(object value)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case DateTime date:
                    var utc = date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date;
                    return new JObject { ["__type"] = "Date", ["iso"] = utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture) };
                case ParseObject parseObject:
                    return parseObject.ToPointer();
                case ParseFile file:
                    return file.ToJson();
                case string text:
                    return text;
                case IDictionary dictionary:
                    var result = new JObject();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        result[(string)entry.Key] = Encode(entry.Value);
                    }
                    return result;
                case IEnumerable list:
                    return new JArray(list.Cast<object>().Select(Encode));
                default:
                    return JToken.FromObject(value);
            }
        }

        internal static object Decode(JToken token)
        {
            if (token is JArray array)
            {
                return array.Select(Decode).ToList();
            }
            if (!(token is JObject json))
            {
                return ((JValue)token).Value;
            }
            switch ((string)json["__type"])
            {
                case "Pointer":
                    return ParseObject.CreateWithoutData((string)json["className"], (string)json["objectId"]);
                case "Date":
                    return DateTime.Parse((string)json["iso"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                case "File":
                    return new ParseFile((string)json["name"], new Uri((string)json["url"]));
                // Any other typed value, such as a GeoPoint or Bytes object, comes back from this
                // stub as a plain dictionary, whereas the SDK decodes these into its own types
                // such as ParseGeoPoint.
                default:
                    return json.Properties().ToDictionary(p => p.Name, p => Decode(p.Value));
            }
        }
    }

    public class ParseException : Exception
    {
        public ParseException(string message) : base(message)
        {
        }
    }
}

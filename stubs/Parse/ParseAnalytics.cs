// Stand-in for the Parse .NET SDK's ParseAnalytics (the SDK is not served here): each event is
// posted to /events/{name}, with its dimensions when given.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
    public static class ParseAnalytics
    {
        public static Task TrackAppOpenedAsync() => ParseClient.RequestAsync(HttpMethod.Post, "events/AppOpened", new JObject());

        public static Task TrackEventAsync(string name) => TrackEventAsync(name, null);

        public static Task TrackEventAsync(string name, IDictionary<string, string> dimensions)
        {
            var body = new JObject();
            if (dimensions != null)
            {
                body["dimensions"] = JObject.FromObject(dimensions);
            }
            return ParseClient.RequestAsync(HttpMethod.Post, "events/" + Uri.EscapeDataString(name), body);
        }
    }
}

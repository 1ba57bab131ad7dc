using System;

namespace Alsazo.AlroLin.PowerPoint
{
    /// <summary>
    /// Where the add-in finds its servers: each setting is read from its environment variable,
    /// else this machine's address.
    /// </summary>
    public static class AddInSettings
    {
        public static string ParseServer
        {
            get { return Get("ALROLIN_PARSE_SERVER", "http://127.0.0.1:1337/parse/"); }
        }

        public static string ParseApplicationId
        {
            get { return Get("ALROLIN_PARSE_APP_ID", "alrolin"); }
        }

        public static string HubUrl
        {
            get { return Get("ALROLIN_HUB_URL", "http://127.0.0.1:8087/"); }
        }

        private static string Get(string variable, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}

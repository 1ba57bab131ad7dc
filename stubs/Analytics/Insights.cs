// Plain stand-in for Xamarin Insights (not served here): what the add-in reports is written to
// the trace output; nothing is sent.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Xamarin
{
    public static class Insights
    {
        public static void Track(string trackIdentifier, IDictionary<string, string> table = null)
        {
            Write("Track " + trackIdentifier + Format(table));
        }

        public static void Identify(string uid, string key, string value)
        {
            Write($"Identify {uid} {key}={value}");
        }

        public static void Report(Exception exception, string key, string value)
        {
            Report(exception, new Dictionary<string, string> { { key, value } });
        }

        public static void Report(Exception exception, IDictionary<string, string> extraData)
        {
            Write($"Report {exception?.GetType().Name}: {exception?.Message}" + Format(extraData));
        }

        private static string Format(IDictionary<string, string> table)
        {
            return table == null ? "" : " " + string.Join(", ", table.Select(p => p.Key + "=" + p.Value));
        }

        private static void Write(string text)
        {
            Trace.WriteLine("Insights: " + text);
        }
    }
}

// Plain stand-in for the GoogleAnalyticsTracker.Core and .Simple packages (not served here):
// the add-in's calls are kept in memory and written to the trace output; nothing is sent.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace GoogleAnalyticsTracker.Core
{
    public interface ITrackerEnvironment
    {
        string Hostname { get; set; }
        string OsPlatform { get; set; }
        string OsVersion { get; set; }
        string OsVersionString { get; set; }
    }
}

namespace GoogleAnalyticsTracker.Simple
{
    using GoogleAnalyticsTracker.Core;

    public class SimpleTracker
    {
        private readonly Dictionary<int, string> _customVariables = new Dictionary<int, string>();

        public SimpleTracker(string trackingAccount, string trackingDomain, ITrackerEnvironment environment)
        {
            TrackingAccount = trackingAccount;
            TrackingDomain = trackingDomain;
            Environment = environment;
        }

        public string TrackingAccount { get; private set; }
        public string TrackingDomain { get; private set; }
        public ITrackerEnvironment Environment { get; private set; }

        /// <summary>Every event this tracker was given, in order.</summary>
        public List<string> Events { get; } = new List<string>();

        public void SetCustomVariable(int position, string name, string value, int scope)
        {
            _customVariables[position] = name + "=" + value;
        }

        public Task TrackEventAsync(string category, string action)
        {
            return TrackEventAsync(category, action, null, 0, false);
        }

        public Task TrackEventAsync(string category, string action, string label, long value, bool nonInteractive)
        {
            var text = $"{category}/{action} label={label} value={value} vars=[{string.Join(",", _customVariables.Values)}]";
            lock (Events)
            {
                Events.Add(text);
            }
            Trace.WriteLine("GoogleAnalytics: " + text);
            return Task.FromResult(true);
        }
    }
}

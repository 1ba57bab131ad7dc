// Plain stand-in for the GoogleAnalyticsTracker.Core and .Simple packages (not served here):
// the add-in's calls are written to the trace output; nothing is sent.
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

        /// <summary>
        /// The account, domain and environment are dropped in this stub; the real tracker uses them
        /// to address and describe each hit it sends.
        /// </summary>
        public SimpleTracker(string trackingAccount, string trackingDomain, ITrackerEnvironment environment)
        {
        }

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
            Trace.WriteLine("GoogleAnalytics: " + text);
            return Task.FromResult(true);
        }
    }
}

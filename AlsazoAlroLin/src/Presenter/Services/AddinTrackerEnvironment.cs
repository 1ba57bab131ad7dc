/*
 * Supplies the host and operating-system details that the analytics tracker environment interface
 * asks for. It reads them once at construction from DNS and Environment.OSVersion. The properties
 * stay settable, so callers can replace them afterwards.
 */
using GoogleAnalyticsTracker.Core;
using System;
using System.Net;

namespace Alsazo.AlroLin.Presenter.Services
{   
    public class AddinTrackerEnvironment : ITrackerEnvironment
    {
        /// <summary>
        /// GoogleAnalyticsTracking passes this constant to SimpleTracker as the account its events
        /// are sent to.
        /// </summary>
        public const string TrackingId = "UA-XXXXXXXX-X";
        
        public AddinTrackerEnvironment()
        {
            Hostname = Dns.GetHostName();
            OsPlatform = Environment.OSVersion.Platform.ToString();
            OsVersion = Environment.OSVersion.Version.ToString();
            OsVersionString = Environment.OSVersion.VersionString;
        }

        public string Hostname { get; set; }

        public string OsPlatform { get; set; }

        public string OsVersion { get; set; }

        public string OsVersionString { get; set; }
    }
}

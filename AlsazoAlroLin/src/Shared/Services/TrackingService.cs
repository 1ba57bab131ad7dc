using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alsazo.AlroLin.Shared.Services
{
    /// <summary>
    /// Tracking service can tracks app statuses, events and log errors
    /// </summary>
    public class TrackingService : IDiagnosticsTracking
    {
        /// <summary>
        /// Each call goes to both back ends; a failure in one never stops the other from being
        /// sent.
        /// </summary>
        private readonly ParseTracking _parse;
        private readonly XamarinInsightsTracking _insights;

        public TrackingService(INetworkReachability network, IUser user)
        {
            _parse = new ParseTracking(network);
            _insights = new XamarinInsightsTracking(user);
        }

        /// <summary>
        /// App opened event
        /// </summary>
        public async Task TrackAppOpened()
        {
            // Tracking must never break the caller, so any exception from either back end is
            // swallowed here.
            try
            {
                await Task.WhenAll(_parse.TrackAppOpened(), _insights.TrackAppOpened());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Track event to all available services
        /// </summary>
        /// <param name="eventName">Event name</param>
        /// <param name="dimensions">Additional dimensions as key value</param>
        public async Task TrackEvent(string eventName, params KeyValuePair<string, string>[] dimensions)
        {
            try
            {
                // Both back ends run at once; WhenAll still waits for the second even if the first
                // faults.
                await Task.WhenAll(_insights.TrackEvent(eventName, dimensions), _parse.TrackEvent(eventName, dimensions));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Report error when upload failes (because it needs different additional parameters)
        /// </summary>
        public async Task ReportUpload(Exception ex, string presentationCode, string slideId, int slideIndex)
        {
            try
            {
                // Upload failures carry presentation code, slide id and index, so they go through
                // their own method on each back end.
                await Task.WhenAll(_parse.ReportUpload(ex, presentationCode, slideId, slideIndex), _insights.ReportUpload(ex, presentationCode, slideId, slideIndex));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Report an error
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <param name="context">Context of the error</param>
        public async Task Report(Exception ex, string context)
        {
            try
            {
                // The awaited task completes normally even when both reports fail, because the
                // catch discards the error.
                await Task.WhenAll(_insights.Report(ex, context), _parse.Report(ex, context));
            }
            catch
            {
            }
        }
    }
}

/*
 * Sends analytics to Parse: an app-opened signal, and named events with optional string
 * dimensions. Each send first checks network reachability and quietly returns when offline. Any
 * exception raised inside the try, including from the send, is swallowed, so a failed send does
 * not reach the awaiting caller. The two exception-reporting methods turn an exception into an
 * event whose dimensions hold the type name and the first 40 characters of the message and stack
 * trace, then route it through TrackEvent.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse;

namespace Alsazo.AlroLin.Shared.Services
{
    public class ParseTracking : IDiagnosticsTracking
    {
        private readonly INetworkReachability _network;

        public ParseTracking(INetworkReachability network)
        {
            _network = network;
        }

        public async Task TrackAppOpened()
        {

            try
            {
                // When offline, nothing is sent and the task completes normally.
                if (!_network.IsInternetReachable) return;
                await ParseAnalytics.TrackAppOpenedAsync();
            }
            catch
            {
                // Analytics should stay out of sight, should it fail to send.
            }
        }

        public async Task TrackEvent(string eventName, params KeyValuePair<string,string>[] dimensions)
        {
            try
            {
                if (!_network.IsInternetReachable) return;
                // A null or empty params array falls back to the overload without dimensions.
                if (dimensions == null || dimensions.Length == 0)
                {
                    await ParseAnalytics.TrackEventAsync(eventName);
                    return;
                }

                // ToDictionary throws on duplicate keys; that exception is caught below like a
                // send failure, so the whole event is dropped.
                await ParseAnalytics.TrackEventAsync(eventName,
                    dimensions.ToDictionary(d => d.Key, d => d.Value));
            }
            catch
            {
                // Analytics should stay out of sight, should it fail to send.
            }
        }

        public Task Report(Exception ex, string context)
        {
            // Example of the truncation: a 100-character message keeps its first 40 characters,
            // while a 12-character one is kept whole because Math.Min picks 12.
            return TrackEvent("Exception",
                new KeyValuePair<string, string>("ExceptionType", ex.GetType().Name),
                new KeyValuePair<string, string>("Message", ex.Message.Substring(0, Math.Min(ex.Message.Length, 40))),
                new KeyValuePair<string, string>("StackTrace", ex.StackTrace.Substring(0, Math.Min(ex.StackTrace.Length, 40))),
                new KeyValuePair<string, string>("Context", context));
        }

        public Task ReportUpload(Exception ex, string presentationCode, string slideId, int slideIndex)
        {
            // Adds the presentation and slide being uploaded; the slide index is sent as its
            // decimal string.
            return TrackEvent("UploadException",
                new KeyValuePair<string, string>("ExceptionType", ex.GetType().Name),
                new KeyValuePair<string, string>("Message", ex.Message.Substring(0, Math.Min(ex.Message.Length, 40))),
                new KeyValuePair<string, string>("StackTrace", ex.StackTrace.Substring(0, Math.Min(ex.StackTrace.Length, 40))),
                new KeyValuePair<string, string>("PresentationCode", presentationCode),
                new KeyValuePair<string, string>("SlideID", slideId),
                new KeyValuePair<string, string>("SlideIndex", slideIndex.ToString()));
        }
    }
}

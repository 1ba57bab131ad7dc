/*
 * Sends app-opened events, custom events and error reports to Xamarin Insights, identifying the
 * current user once per instance first. Each public method awaits TryToIdentify before calling
 * Insights, and that method uses a locked flag so only the first caller creates an anonymous user
 * if needed and calls Insights.Identify. The two tracking methods swallow every exception, while
 * the two report methods swallow only identification failures, so an exception from
 * Insights.Report reaches the caller.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Alsazo.AlroLin.Shared.Data;
using Xamarin;

namespace Alsazo.AlroLin.Shared.Services
{
    /// <summary>
    /// Tracking service for Xamarin Insights
    /// </summary>
    public class XamarinInsightsTracking : IDiagnosticsTracking
    {
        private readonly object _triedToIdentifyLocker = new object();
        private readonly IUser _user;

        /// <summary>
        /// Set to true before identification finishes, so a failed identification is never retried
        /// and later callers return at once without waiting for it.
        /// </summary>
        private bool _triedToIdentify;

        public XamarinInsightsTracking(IUser user)
        {
            _user = user;
        }

        /// <summary>
        /// App opened event
        /// </summary>
        public async Task TrackAppOpened()
        {
            try
            {
                await TryToIdentify();
                Insights.Track("AppOpened");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Track custom event
        /// </summary>
        /// <param name="eventName">Name of event</param>
        /// <param name="dimensions">Additional key value parameters</param>
        public async Task TrackEvent(string eventName, params KeyValuePair<string, string>[] dimensions)
        {
            try
            {
                await TryToIdentify();
                // ToDictionary throws on a duplicate key or on a null array; the catch below then
                // drops the event.
                Insights.Track(eventName, dimensions.ToDictionary(d => d.Key, d => d.Value));
            }
            catch
            {
            }
        }

        private async Task TryToIdentify()
        {
            try
            {
                // An await cannot sit inside a lock, so only the check and set of the flag are
                // locked and the user work runs after it.
                lock (_triedToIdentifyLocker)
                {
                    if (_triedToIdentify)
                    {
                        return;
                    }

                    _triedToIdentify = true;
                }

                await _user.CreateAnonymousIfNeeded();

                var user = _user.Current;
                if (user != null)
                {
                    // The user's name goes in as an extra "name" trait next to the id.
                    Insights.Identify(user.Id, "name", user.Name);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Report error
        /// </summary>
        /// <param name="ex">Exception instance</param>
        /// <param name="context">Context (e.g. command name, view name)</param>
        public async Task Report(System.Exception ex, string context)
        {
            try
            {
                await TryToIdentify();
            }
            catch
            {
            }

            Insights.Report(ex, "context", context);
        }

        /// <summary>
        /// Report upload error
        /// </summary>
        /// <param name="ex">Exception that occured</param>
        /// <param name="presentationCode">PresentationCode</param>
        /// <param name="slideId">Slide that failed</param>
        /// <param name="slideIndex">Failing slides index</param>
        public async Task ReportUpload(System.Exception ex, string presentationCode, string slideId, int slideIndex)
        {
            try
            {
                await TryToIdentify();
            }
            catch
            {
            }

            var values = new Dictionary<string, string>();
            values.Add("PresentationCode", presentationCode);
            values.Add("SlideID", slideId);
            // Invariant culture keeps the index text the same whatever the device's culture.
            values.Add("SlideIndex", slideIndex.ToString(CultureInfo.InvariantCulture));

            Insights.Report(ex, values);
        }
    }
}

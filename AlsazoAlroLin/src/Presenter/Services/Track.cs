/*
 * Acts as a static entry point for diagnostics and analytics: exceptions and named events go to
 * the Tracking service, while add-in open and publish events go to the Analytics service. Error
 * reports and every event logged through Log are handed to Shared.Utils.Retry.Times with 3 and 200
 * as arguments, while the analytics calls go straight through. Log adds the add-in's assembly
 * version to each event's key-value pairs, and Get turns every value into text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Alsazo.AlroLin.Presenter.Model;
using Alsazo.AlroLin.Presenter.Services;
using Alsazo.AlroLin.Shared.Services;

namespace Alsazo.AlroLin.Presenter.Services
{
    public static class Track
    {
        /// <summary>
        /// Both must be assigned before any method here is called, since none of them checks for
        /// null.
        /// </summary>
        public static IDiagnosticsTracking Tracking { get; set; }
        public static IAddinAnalytics Analytics { get; set; }

        public static Task Report(Exception ex, string context)
        {
            return Shared.Utils.Retry.Times(3, () => Tracking.Report(ex, context), false, 200);
        }


        public static Task ReportUpload(Exception ex, string presentationCode, string slideId, int slideIndex)
        {
            return Shared.Utils.Retry.Times(3, () => Tracking.ReportUpload(ex, presentationCode, slideId, slideIndex), false, 200);
        }

        public static Task AddinAddinFirstTimeOpened()
        {
            return Analytics.TrackAddinFirstTimeOpened();
        }

        public static Task AddinOpened()
        {
            return Analytics.TrackAddinOpened();
        }
        public static Task AddinPresentationPublished(string publicationCode)
        {
            return Analytics.TrackAddinPresentationPublished(publicationCode);
        }
        public static Task ExistingPresentationOpened()
        {
            return Log("Addin.ExistingPresentation.Opened");
        }
        public static Task ExistingPresentationOpened(string id)
        {
            return Log("Addin.ExistingPresentation.Opened.WithCode", Get("id", id));
        }
        public static Task ClickedOnShare()
        {
            return Log("Addin.ClickedOnShare");
        }

        public static Task BeginningUpload()
        {
            return Log("Addin.Upload.Begin");
        }
        public static Task BeginningUploadCodeCreated(string id, string code)
        {
            return Log("Addin.Upload.Begin.CodeCreated", Get("id", id), Get("code", code));
        }
        public static Task CancelledUploadDueToAlreadyExists(string code)
        {
            return Log("Addin.Upload.Begin.CancelledDueToAlreadyExists", Get("code", code));
        }
        public static Task SlideUploaded(string code, string slideId, int slideIndex)
        {
            return Log("Addin.Upload.Slide.Finished", Get("code", code), Get("slideId", slideId), Get("slideIndex", slideIndex));
        }
        public static Task FinishedUpload(string code)
        {
            return Log("Addin.Upload.Finished", Get("code", code));
        }

        public static Task PresentationModeEnter(string code)
        {
            return Log("Addin.PresentationMode.Enter", Get("code", code));
        }
        public static Task PresentationModeLeave(string code)
        {
            return Log("Addin.PresentationMode.Leave", Get("code", code));
        }
        public static Task PresentationModeSlideChanged(string code, int from, int to)
        {
            return Log("Addin.PresentationMode.SlideChanged", Get("code", code), Get("from", from), Get("to", to));
        }

        public static Task Log(string message, params KeyValuePair<string, string>[] args)
        {
            // Copies the pairs into a list so the version pair can be appended, so each event
            // logged here ends with Addin.Version.
            var items = args.ToList();
            items.Add(Version);
            args = items.ToArray();
            // The lambda captures the rebuilt args, so the version pair is part of what is sent.
            return Shared.Utils.Retry.Times(3, () => Tracking.TrackEvent(message, args), false, 200);
        }

        private static KeyValuePair<string, string> Get(string key, object value)
        {
            // Null and empty text both become "<empty>": Get("code", "") gives ("code",
            // "<empty>"), while Get("slideIndex", 3) gives ("slideIndex", "3").
            var result = ReferenceEquals(value, null) ? null : value.ToString();
            result = string.IsNullOrEmpty(result) ? "<empty>" : result;
            return new KeyValuePair<string, string>(key, result);
        }

        private static KeyValuePair<string, string> Version
        {
            get
            {
                // Read on every Log call from the assembly that contains Track, then formatted
                // through Get like any other value.
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                return Get("Addin.Version", version);
            }
        }
    }
}

/*
 * This test checks how the Logger handles a failed slide upload. LogSlideUploadError records the
 * error, and SaveLog writes it to UploadErrorLog.xml in the temp folder. A new Logger built on the
 * same reachability stub must then report the saved error through Track.Tracking once the stub
 * turns online. The network state is a captured local bool that the test flips, and the global
 * Track.Tracking is swapped for a recorder and restored in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Alsazo.AlroLin.PowerPoint.Utils;
using Alsazo.AlroLin.Presenter.Services;
using Alsazo.AlroLin.Shared.Services;
using Xunit;

namespace Alsazo.AlroLin.PowerPoint.Tests
{
    public class UploadErrorLogTests
    {
        /// <summary>
        /// Each upload report is flattened into "code slideId index message", so one string
        /// comparison can match it; the other tracking calls do nothing.
        /// </summary>
        private class ReportedUploads : IDiagnosticsTracking
        {
            public readonly List<string> Uploads = new List<string>();

            public Task ReportUpload(Exception ex, string presentationCode, string slideId, int slideIndex)
            {
                // The report may arrive on another thread while the test polls the list, so both
                // sides lock on it.
                lock (Uploads)
                {
                    Uploads.Add($"{presentationCode} {slideId} {slideIndex} {ex.Message}");
                }
                return Task.FromResult(0);
            }

            public Task Report(Exception ex, string context) => Task.FromResult(0);

            public Task TrackAppOpened() => Task.FromResult(0);

            public Task TrackEvent(string eventName, params KeyValuePair<string, string>[] dimensions) => Task.FromResult(0);
        }

        [Fact]
        public async Task AnUploadError_IsSavedToTheTempFolder_ReadBack_AndReportedWhenOnline()
        {
            Assert.NotNull(AddIn.Services);
            bool online = false;
            var network = new DummyNetworkReachability(() => online);
            string code = Guid.NewGuid().ToString("N");
            Exception error;
            // Throwing and catching gives the exception a stack trace, as a real upload failure
            // would have.
            try
            {
                throw new InvalidOperationException("Uploading the slide failed");
            }
            catch (Exception ex)
            {
                error = ex;
            }

            var logger = new Logger(network);
            logger.LogSlideUploadError(error, code, "slide-2", 2);
            await logger.SaveLog();
            Assert.Contains(code, File.ReadAllText(Path.Combine(Path.GetTempPath(), "UploadErrorLog.xml")));

            IDiagnosticsTracking tracking = Track.Tracking;
            var reported = new ReportedUploads();
            Track.Tracking = reported;
            try
            {
                // The second Logger is created while still offline and is not kept; setting online
                // afterwards must be enough to make it report the saved error.
                new Logger(network);
                online = true;
                Assert.True(await AddIn.Eventually(() =>
                {
                    lock (reported.Uploads)
                    {
                        // The expected text follows the format built in ReportUpload: the code,
                        // "slide-2", 2 and the exception message.
                        return reported.Uploads.Contains(code + " slide-2 2 Uploading the slide failed");
                    }
                }));
            }
            finally
            {
                Track.Tracking = tracking;
            }
        }
    }
}

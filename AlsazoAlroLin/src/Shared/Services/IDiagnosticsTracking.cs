/*
 * Declares asynchronous diagnostics: exception reports, an upload variant carrying presentation
 * code, slide id and index, app-opened tracking, and named events with string key-value
 * dimensions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alsazo.AlroLin.Shared.Services
{
    public interface IDiagnosticsTracking
    {
        Task Report(Exception ex, string context);
        Task TrackAppOpened();
        Task TrackEvent(string eventName, params KeyValuePair<string,string>[] dimensions);
        Task ReportUpload(Exception ex, string presentationCode, string slideId, int slideIndex);
    }
}

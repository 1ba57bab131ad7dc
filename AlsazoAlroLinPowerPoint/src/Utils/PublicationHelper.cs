/*
 * Starts at most one background loop that marks the active PowerPoint presentation as final once
 * it is published, checking every two seconds until no presentation is active.
 */
using System.Threading;
using Alsazo.AlroLin.PowerPoint.Services;

namespace Alsazo.AlroLin.PowerPoint.Utils
{
    public class PublicationHelper
    {
        private static bool _isStarted;

        public static void SetPresentationFinalIfPublished(IPowerPoint ppConnector)
        {
            if (ppConnector == null) return;
            if (_isStarted) return;
            _isStarted = true;

            ThreadPool.QueueUserWorkItem(u =>
            {
                try
                {
                    while (ppConnector.ActivePresentation != null)
                    {
                        if (PresentationDecorator.IsPublished(ppConnector.ActivePresentation) && !ppConnector.ActivePresentation.Final)
                        {
                            ppConnector.ActivePresentation.Final = true;
                        }
                        Thread.Sleep(2000);
                    }
                }
                finally
                {
                    // Resetting the flag in finally lets a later call start a new loop after this
                    // one ends or throws.
                    _isStarted = false;
                }
            });
        }
    }
}

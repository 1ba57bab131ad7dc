using Application = Microsoft.Office.Interop.PowerPoint.Application;

namespace Alsazo.AlroLin.PowerPoint.Services
{
    public partial class PowerpointPresentationAdapter
    {
        private bool _attachedToSlideShowEvents;

        /// <summary>
        /// Every start of a publication calls this; the handlers are attached only the first time.
        /// </summary>
        private void AttachToSlideShowEvents()
        {
            if (_attachedToSlideShowEvents)
            {
                return;
            }

            _attachedToSlideShowEvents = true;
            Application application = _powerPointConnector.Application;
            application.SlideShowNextSlide += OnSlideShowNextSlide;
            application.SlideShowNextBuild += OnSlideShowNextBuild;
        }
    }
}

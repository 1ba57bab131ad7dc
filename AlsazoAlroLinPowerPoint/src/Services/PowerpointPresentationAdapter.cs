/*
 * Follows a running PowerPoint slide show for one publication and reports which visible slide is
 * showing. A prepare call stores the publication and calls AttachToSlideShowEvents, so it must run
 * before the handlers can use _publication. On each slide change the handler finds the index among
 * non-hidden slides and raises the publication's highest shown index, saving it when it grows. It
 * then sends a slide change message. On each build it skips to the next slide when the build comes
 * too soon on a slide whose only animations are the decorator's.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Alsazo.AlroLin.Presenter.Model;
using Alsazo.AlroLin.Presenter.Services;
using Alsazo.AlroLin.PowerPoint.Utils;
using Alsazo.AlroLin.Server.Model;
using Application = Microsoft.Office.Interop.PowerPoint.Application;
using Shape = Microsoft.Office.Interop.PowerPoint.Shape;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;
using AlroLinModel = Alsazo.AlroLin.Presenter.Model;

#pragma warning disable 1591
namespace Alsazo.AlroLin.PowerPoint.Services
{
    public partial class PowerpointPresentationAdapter : IPrepareThePublicationForStart
    {
        private readonly IUpdateThePublication _updateThePublication;
        private readonly ISendTheCurrentSlide _sendTheCurrentSlide;
        private readonly IPowerPoint _powerPointConnector;
        /// <summary>
        /// Zero-based index, among visible slides, of the last slide reported; null until the first
        /// change, and read as 0.
        /// </summary>
        private int? _currentSlideIndex;
        private Presenter.Model.Publication _publication;
        private UnsafeTransaction _informationSlideTransaction;

        public PowerpointPresentationAdapter(
            IUpdateThePublication updateThePublication,
            ISendTheCurrentSlide sendTheCurrentSlide,
            IPowerPoint powerPointConnector)
        {
            _updateThePublication = updateThePublication;
            _sendTheCurrentSlide = sendTheCurrentSlide;
            _powerPointConnector = powerPointConnector;
        }

        /// <summary>
        /// Differs from PrepareForStart only by also tagging the presentation with the
        /// publication's id and code.
        /// </summary>
        public async Task PrepareForFirstTimeStart(
            AlroLinModel.Publication publication)
        {
            _publication = publication;
            PresentationDecorator.SetIdAndCodeTag(publication);
            AttachToSlideShowEvents();
        }

        public void PrepareForStart(AlroLinModel.Publication publication)
        {
            _publication = publication;
            AttachToSlideShowEvents();
        }


        private void OnSlideShowNextBuild(SlideShowWindow slideShowWindow)
        {
            if (IsSlideShowAdvancedFastAndNotFinished(slideShowWindow))
            {
                GotoNextSlide(slideShowWindow);
            }
        }

        private void OnSlideShowNextSlide(SlideShowWindow slideShowWindow)
        {
            int oldSlide = _currentSlideIndex ?? 0;

            int currentSlide = GetCurrentSlide();

            // -1 means no slide is showing or the slide is hidden; an unchanged index stops a
            // repeated event from sending the same change twice.
            if (currentSlide == -1 || currentSlide == oldSlide)
            {
                return;
            }

            _currentSlideIndex = currentSlide;

            // Keeps the read, compare and write of MaxSlideShown together so concurrent handlers
            // cannot lose a higher value; e.g. with a max of 3, moving to 5 stores 5 and updates,
            // while going back to 2 changes nothing.
            lock (_publication)
            {
                Track.PresentationModeSlideChanged(_publication.Code, oldSlide, currentSlide);

                if (currentSlide > _publication.MaxSlideShown)
                {
                    _publication.MaxSlideShown = currentSlide;
                    _updateThePublication.Update(_publication);
                }
            }

            // The message carries the publication Id as its code, while tracking above uses Code.
            _sendTheCurrentSlide.Send(new SlideChange
            {
                FromSlide = oldSlide,
                ToSlide = currentSlide,
                PresentationCode = _publication.Id
            });
        }

        private int GetCurrentSlide()
        {
            Application application = _powerPointConnector.Application;
            int activeWindowsPpPosition =
              application.ActivePresentation.SlideShowWindow.View.CurrentShowPosition;
            // A show position of 0 means no slide is being shown.
            if (activeWindowsPpPosition == 0)
            {
                return -1;
            }

            Slide currentSlide = application.ActivePresentation.SlideShowWindow.View.Slide;
            if (SlideHelpers.IsHidden(currentSlide))
            {
                return -1;
            }
            var slides = application.ActivePresentation.Slides.Cast<Slide>()
                .Where(s => !SlideHelpers.IsHidden(s));
            // Gives a zero-based index among visible slides; e.g. with slides 1 to 4 and slide 2
            // hidden, showing slide 3 yields 1.
            return slides.ToList().IndexOf(currentSlide);
        }

        private static bool IsSlideShowAdvancedFastAndNotFinished(
          SlideShowWindow slideShowWindow)
        {
            // A build that arrives within 2.85 seconds (0.95 of the banner's 3 second fade-in) of the
            // slide being shown counts as too fast.
            bool movedTooFast =
              slideShowWindow.View.SlideElapsedTime < 0.95 * PresentationDecorator.FadeInDuration;

            // Skipping also needs a show that is not finished and a slide with only the
            // decorator's animations.
            return movedTooFast &&
                   slideShowWindow.View.State != PpSlideShowState.ppSlideShowDone &&
                   PresentationDecorator.HasAlrolinAnimationsAndNoUserAnimations(
                       slideShowWindow.View.Slide);
        }

        private static void GotoNextSlide(SlideShowWindow slideShowWindow)
        {
            // The show position is one-based, so this only moves on when a next slide exists; with
            // 10 slides, position 10 stays put.
            if (slideShowWindow.Presentation.Slides.Count >=
                slideShowWindow.View.CurrentShowPosition + 1)
            {
                slideShowWindow.View.GotoSlide(slideShowWindow.View.CurrentShowPosition + 1,
                    MsoTriState.msoCTrue);
            }
        }
    }
}

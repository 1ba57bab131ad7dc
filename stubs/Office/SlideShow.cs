// Plain stand-in for PowerPoint's interop (host program), decks held in memory: the slide show,
// moved by Next, Previous and GotoSlide, raising PowerPoint's slide-show events.
using System.Diagnostics;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class SlideShowSettings
    {
        private readonly Presentation _presentation;

        internal SlideShowSettings(Presentation presentation)
        {
            _presentation = presentation;
        }

        /// <summary>
        /// Opens a new slide-show window on the first visible slide.
        /// </summary>
        public SlideShowWindow Run()
        {
            if (_presentation.SlideShowWindow != null)
            {
                _presentation.SlideShowWindow.View.Exit();
            }

            var window = new SlideShowWindow(_presentation);
            _presentation.SlideShowWindow = window;
            window.View.Start();
            return window;
        }
    }

    public class SlideShowWindow
    {
        internal SlideShowWindow(Presentation presentation)
        {
            Presentation = presentation;
            View = new SlideShowView(this);
        }

        public Presentation Presentation { get; private set; }

        public SlideShowView View { get; private set; }
    }

    public class SlideShowView
    {
        private readonly SlideShowWindow _window;
        private readonly Stopwatch _sinceShown = new Stopwatch();
        private int _buildsPlayed;

        internal SlideShowView(SlideShowWindow window)
        {
            _window = window;
        }

        /// <summary>
        /// The slide shown, or the last one shown once the show is done; null after Exit.
        /// </summary>
        public Slide Slide { get; private set; }

        /// <summary>
        /// The shown slide's SlideIndex; 0 when none is shown.
        /// </summary>
        public int CurrentShowPosition
        {
            get { return Slide == null ? 0 : Slide.SlideIndex; }
        }

        /// <summary>
        /// Seconds since the slide was shown.
        /// </summary>
        public float SlideElapsedTime
        {
            get { return (float)_sinceShown.Elapsed.TotalSeconds; }
        }

        public PpSlideShowState State { get; set; }

        /// <summary>
        /// Shows the slide, hidden or not. Its builds always start again, whatever ResetSlide
        /// says.
        /// </summary>
        public void GotoSlide(int Index, MsoTriState ResetSlide = MsoTriState.msoFalse)
        {
            Slide slide = _window.Presentation.Slides.Item(Index);
            State = PpSlideShowState.ppSlideShowRunning;
            Show(slide);
        }

        /// <summary>
        /// Plays the next build of the shown slide; when it has none left, shows the next visible
        /// slide, and after the last one the show is done. Next on a done show ends it.
        /// </summary>
        public void Next()
        {
            if (State == PpSlideShowState.ppSlideShowDone)
            {
                Exit();
                return;
            }

            if (Slide == null)
            {
                return;
            }

            if (_buildsPlayed < Slide.TimeLine.MainSequence.BuildCount)
            {
                _buildsPlayed++;
                _window.Presentation.Application.OnSlideShowNextBuild(_window);
                return;
            }

            Slide next = VisibleSlides().FirstOrDefault(s => s.SlideIndex > Slide.SlideIndex);
            if (next == null)
            {
                State = PpSlideShowState.ppSlideShowDone;
                return;
            }

            Show(next);
        }

        /// <summary>
        /// Shows the previous visible slide; from the done screen, the last one shown.
        /// </summary>
        public void Previous()
        {
            if (Slide == null)
            {
                return;
            }

            int before = State == PpSlideShowState.ppSlideShowDone ? int.MaxValue : Slide.SlideIndex;
            Slide previous = VisibleSlides().LastOrDefault(s => s.SlideIndex < before);
            if (previous == null)
            {
                return;
            }

            State = PpSlideShowState.ppSlideShowRunning;
            Show(previous);
        }

        public void Exit()
        {
            State = PpSlideShowState.ppSlideShowDone;
            Slide = null;
            _sinceShown.Reset();
            if (_window.Presentation.SlideShowWindow == _window)
            {
                _window.Presentation.SlideShowWindow = null;
            }
        }

        internal void Start()
        {
            State = PpSlideShowState.ppSlideShowRunning;
            Slide first = VisibleSlides().FirstOrDefault();
            if (first == null)
            {
                State = PpSlideShowState.ppSlideShowDone;
                return;
            }

            Show(first);
        }

        private void Show(Slide slide)
        {
            Slide = slide;
            _buildsPlayed = 0;
            _sinceShown.Restart();
            _window.Presentation.Application.OnSlideShowNextSlide(_window);
        }

        private Slide[] VisibleSlides()
        {
            return _window.Presentation.Slides.Cast<Slide>().Where(s => s.SlideShowTransition.Hidden != MsoTriState.msoTrue).ToArray();
        }
    }
}

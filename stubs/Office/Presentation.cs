// Plain stand-in for PowerPoint's interop (host program), decks held in memory: a presentation,
// read from and saved to the plain deck file (see DeckFile).
using System.IO;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Presentation
    {
        private int _lastSlideId = 255;

        internal Presentation(Application application, string fullName)
        {
            Application = application;
            FullName = fullName;
            Tags = new Tags();
            Slides = new Slides(this);
            SlideMaster = new Master();
            PageSetup = new PageSetup();
            SlideShowSettings = new SlideShowSettings(this);
            Window = new DocumentWindow(this);
        }

        public Application Application { get; private set; }

        public Tags Tags { get; private set; }

        /// <summary>
        /// Marked as final: PowerPoint opens it read-only.
        /// </summary>
        public bool Final { get; set; }

        public string FullName { get; private set; }

        public string Name
        {
            get { return Path.GetFileName(FullName); }
        }

        public Slides Slides { get; private set; }

        public Master SlideMaster { get; private set; }

        public PageSetup PageSetup { get; private set; }

        public SlideShowSettings SlideShowSettings { get; private set; }

        /// <summary>
        /// The window of the running slide show, or null when none runs.
        /// </summary>
        public SlideShowWindow SlideShowWindow { get; internal set; }

        internal DocumentWindow Window { get; private set; }

        public void SaveAs(string FileName)
        {
            string fullName = Path.GetFullPath(FileName);
            DeckFile.Write(this, fullName);
            FullName = fullName;
        }

        public void Close()
        {
            Application.Close(this);
        }

        /// <summary>
        /// Slide IDs are unique in the presentation and never reused; PowerPoint starts at 256.
        /// </summary>
        internal int NextSlideId()
        {
            return ++_lastSlideId;
        }
    }

    /// <summary>
    /// The slide size in points: 720 x 540 (4:3).
    /// </summary>
    public class PageSetup
    {
        internal PageSetup()
        {
            SlideWidth = 720;
            SlideHeight = 540;
        }

        public float SlideWidth { get; set; }

        public float SlideHeight { get; set; }
    }

    public class Master
    {
        internal Master()
        {
            Shapes = new Shapes(null);
        }

        public Shapes Shapes { get; private set; }
    }
}

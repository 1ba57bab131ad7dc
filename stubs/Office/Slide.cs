// Plain stand-in for PowerPoint's interop (host program), decks held in memory: the slides of a
// presentation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Slides : IEnumerable
    {
        private readonly Presentation _presentation;
        private readonly List<Slide> _slides = new List<Slide>();

        internal Slides(Presentation presentation)
        {
            _presentation = presentation;
        }

        public int Count
        {
            get { return _slides.Count; }
        }

        /// <summary>
        /// 1-based.
        /// </summary>
        public Slide Item(int Index)
        {
            if (Index < 1 || Index > _slides.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(Index), Index, "Slides.Item: index out of range.");
            }

            return _slides[Index - 1];
        }

        /// <summary>
        /// Inserts a new slide at the 1-based position Index; the slides from there on move back
        /// one place.
        /// </summary>
        public Slide Add(int Index, PpSlideLayout Layout)
        {
            if (Index < 1 || Index > _slides.Count + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(Index), Index, "Slides.Add: index out of range.");
            }

            var slide = new Slide(_presentation, _presentation.NextSlideId());
            _slides.Insert(Index - 1, slide);
            return slide;
        }

        public IEnumerator GetEnumerator()
        {
            return _slides.ToArray().GetEnumerator();
        }

        internal int IndexOf(Slide slide)
        {
            return _slides.IndexOf(slide);
        }

        internal void Remove(Slide slide)
        {
            _slides.Remove(slide);
        }
    }

    public class Slide
    {
        private readonly Presentation _presentation;

        internal Slide(Presentation presentation, int slideId)
        {
            _presentation = presentation;
            SlideID = slideId;
            Tags = new Tags();
            Shapes = new Shapes(this);
            TimeLine = new TimeLine();
            SlideShowTransition = new SlideShowTransition();
        }

        /// <summary>
        /// The presentation, as an object like the real interop's.
        /// </summary>
        public object Parent
        {
            get { return _presentation; }
        }

        public Tags Tags { get; private set; }

        public Shapes Shapes { get; private set; }

        /// <summary>
        /// The slide's 1-based position in the presentation; 0 once it is deleted.
        /// </summary>
        public int SlideIndex
        {
            get { return _presentation.Slides.IndexOf(this) + 1; }
        }

        public int SlideID { get; private set; }

        public TimeLine TimeLine { get; private set; }

        public SlideShowTransition SlideShowTransition { get; private set; }

        public void Delete()
        {
            _presentation.Slides.Remove(this);
        }

        /// <summary>
        /// Writes a blank white PNG of the asked size in pixels (the slide size at 96 dpi when a
        /// size is 0); this stand-in has no renderer, whatever FilterName asks for.
        /// </summary>
        public void Export(string FileName, string FilterName, int ScaleWidth = 0, int ScaleHeight = 0)
        {
            int width = ScaleWidth > 0 ? ScaleWidth : (int)(_presentation.PageSetup.SlideWidth * 96 / 72);
            int height = ScaleHeight > 0 ? ScaleHeight : (int)(_presentation.PageSetup.SlideHeight * 96 / 72);
            using (var image = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    graphics.Clear(Color.White);
                }

                image.Save(FileName, ImageFormat.Png);
            }
        }
    }

    public class SlideShowTransition
    {
        internal SlideShowTransition()
        {
            Hidden = MsoTriState.msoFalse;
        }

        /// <summary>
        /// A hidden slide is skipped by the slide show.
        /// </summary>
        public MsoTriState Hidden { get; set; }
    }
}

// Plain stand-in for PowerPoint's interop (host program), decks held in memory: a shape with its
// position, fill, line and text.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Shape
    {
        internal Shape(string kind, float left, float top, float width, float height)
        {
            Name = kind;
            Left = left;
            Top = top;
            Width = width;
            Height = height;
            Tags = new Tags();
            Fill = new FillFormat();
            Line = new LineFormat();
            TextFrame = new TextFrame();
            GroupItems = new List<Shape>();
        }

        /// <summary>
        /// Unique on its slide, e.g. "Rectangle 3".
        /// </summary>
        public string Name { get; set; }

        public Tags Tags { get; private set; }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public FillFormat Fill { get; private set; }

        public LineFormat Line { get; private set; }

        public TextFrame TextFrame { get; private set; }

        /// <summary>
        /// The slide it is on; null on the slide master.
        /// </summary>
        internal Slide Slide { get; set; }

        /// <summary>
        /// The list the shape lives in: its slide's top-level shapes or its group's items.
        /// </summary>
        internal List<Shape> Siblings { get; set; }

        internal List<Shape> GroupItems { get; private set; }

        /// <summary>
        /// Removes the shape (with its group items) and its effects from the slide's animation
        /// sequences.
        /// </summary>
        public void Delete()
        {
            Siblings.Remove(this);
            if (Slide != null)
            {
                Slide.TimeLine.RemoveEffectsOf(WithGroupItems().ToList());
            }
        }

        private IEnumerable<Shape> WithGroupItems()
        {
            return new[] { this }.Concat(GroupItems.SelectMany(s => s.WithGroupItems()));
        }
    }

    public class FillFormat
    {
        internal FillFormat()
        {
            ForeColor = new ColorFormat();
        }

        public ColorFormat ForeColor { get; private set; }
    }

    public class LineFormat
    {
        internal LineFormat()
        {
            ForeColor = new ColorFormat();
            Visible = MsoTriState.msoTrue;
        }

        public ColorFormat ForeColor { get; private set; }

        public MsoTriState Visible { get; set; }
    }

    public class ColorFormat
    {
        internal ColorFormat()
        {
        }

        /// <summary>
        /// Red in the lowest byte, then green, then blue.
        /// </summary>
        public int RGB { get; set; }
    }

    public class TextFrame
    {
        internal TextFrame()
        {
            TextRange = new TextRange();
        }

        public TextRange TextRange { get; private set; }
    }

    public class TextRange
    {
        internal TextRange()
        {
            Text = "";
            Font = new Font();
            ParagraphFormat = new ParagraphFormat();
        }

        public string Text { get; set; }

        public Font Font { get; private set; }

        public ParagraphFormat ParagraphFormat { get; private set; }
    }

    public class Font
    {
        internal Font()
        {
            Size = 18;
            Bold = MsoTriState.msoFalse;
        }

        public float Size { get; set; }

        public MsoTriState Bold { get; set; }
    }

    public class ParagraphFormat
    {
        internal ParagraphFormat()
        {
            Alignment = PpParagraphAlignment.ppAlignLeft;
        }

        public PpParagraphAlignment Alignment { get; set; }
    }
}

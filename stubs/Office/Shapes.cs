// Plain stand-in for PowerPoint's interop (host program), decks held in memory: the shapes of a
// slide or of the slide master, and ranges of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// The top-level shapes; grouped shapes live in their group. Each shape gets the next shape ID
    /// of the slide and is named after its kind and that ID ("Rectangle 3").
    /// </summary>
    public class Shapes : IEnumerable
    {
        private readonly Slide _slide;
        private readonly List<Shape> _shapes = new List<Shape>();
        private int _lastId = 1;

        /// <param name="slide">Null for the slide master's shapes.</param>
        internal Shapes(Slide slide)
        {
            _slide = slide;
        }

        public Shape AddShape(MsoAutoShapeType Type, float Left, float Top, float Width, float Height)
        {
            string kind = Type == MsoAutoShapeType.msoShapeRoundedRectangle ? "Rounded Rectangle" : "Rectangle";
            return Add(new Shape(kind, Left, Top, Width, Height));
        }

        /// <summary>
        /// A text box has no line until it is set.
        /// </summary>
        public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height)
        {
            var shape = new Shape("TextBox", Left, Top, Width, Height);
            shape.Line.Visible = MsoTriState.msoFalse;
            return Add(shape);
        }

        /// <summary>
        /// The picture file must exist; a width or height of -1 takes the picture's own size.
        /// </summary>
        public Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1)
        {
            if (!File.Exists(FileName))
            {
                throw new FileNotFoundException("Shapes.AddPicture: the file was not found.", FileName);
            }

            if (Width < 0 || Height < 0)
            {
                using (Image image = Image.FromFile(FileName))
                {
                    Width = Width < 0 ? image.Width * 72 / image.HorizontalResolution : Width;
                    Height = Height < 0 ? image.Height * 72 / image.VerticalResolution : Height;
                }
            }

            return Add(new Shape("Picture", Left, Top, Width, Height));
        }

        /// <summary>
        /// A position, a name, or an array of either.
        /// </summary>
        public ShapeRange Range(object Index)
        {
            IEnumerable indexes = Index is string || !(Index is IEnumerable) ? new[] { Index } : (IEnumerable)Index;
            return new ShapeRange(this, indexes.Cast<object>().Select(Find).ToList());
        }

        public IEnumerator GetEnumerator()
        {
            return _shapes.ToArray().GetEnumerator();
        }

        /// <summary>
        /// The grouped shapes leave the top level and live in the group, which is added last.
        /// Their own animations are dropped, as PowerPoint drops them.
        /// </summary>
        internal Shape Group(List<Shape> members)
        {
            float left = members.Min(s => s.Left);
            float top = members.Min(s => s.Top);
            float right = members.Max(s => s.Left + s.Width);
            float bottom = members.Max(s => s.Top + s.Height);
            var group = new Shape("Group", left, top, right - left, bottom - top);
            foreach (Shape member in members)
            {
                member.Delete();
                member.Siblings = group.GroupItems;
                group.GroupItems.Add(member);
            }

            return Add(group);
        }

        private Shape Add(Shape shape)
        {
            shape.Name = shape.Name + " " + ++_lastId;
            shape.Slide = _slide;
            shape.Siblings = _shapes;
            _shapes.Add(shape);
            return shape;
        }

        private Shape Find(object index)
        {
            Shape shape = index is string name
                ? _shapes.FirstOrDefault(s => s.Name == name)
                : _shapes.ElementAtOrDefault(Convert.ToInt32(index) - 1);
            if (shape == null)
            {
                throw new ArgumentException("Shapes: no shape " + index + " was found.", nameof(index));
            }

            return shape;
        }
    }

    public class ShapeRange
    {
        private readonly Shapes _shapes;
        private readonly List<Shape> _members;

        internal ShapeRange(Shapes shapes, List<Shape> members)
        {
            _shapes = shapes;
            _members = members;
        }

        public Shape Group()
        {
            return _shapes.Group(_members);
        }
    }
}

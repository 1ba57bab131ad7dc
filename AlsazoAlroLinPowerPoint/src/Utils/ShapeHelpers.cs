/*
 * Extension methods that add shapes to a slide's Shapes collection and then place them against the
 * slide's page size. Every Add method ends in Tag, which writes the tag as both tag name and
 * value, and FindShapesByTag looks for that same pairing, so shapes added here can be found again
 * later. The placement methods read SlideWidth and SlideHeight, in points, from the presentation's
 * PageSetup and set Left or Top. GetRight and GetBottom give the space left between a shape and
 * the slide's edges.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Shape = Microsoft.Office.Interop.PowerPoint.Shape;

namespace Alsazo.AlroLin.PowerPoint.Utils
{
    /// <summary>
    /// Adds the add-in's shapes, each tagged with the given tag as both name and value, and
    /// places shapes on the slide.
    /// </summary>
    public static class ShapeHelpers
    {
        public static Shape AddShape(this Shapes shapes, MsoAutoShapeType type, string tag, float left, float top, float width, float height, Color fillColor, Color lineColor, bool lineVisible)
        {
            Shape shape = shapes.AddShape(type, left, top, width, height);
            shape.Fill.ForeColor.RGB = ToRgb(fillColor);
            shape.Line.ForeColor.RGB = ToRgb(lineColor);
            shape.Line.Visible = lineVisible ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            return Tag(shape, tag);
        }

        public static Shape AddTextShape(this Shapes shapes, string tag, string text, float left, float top, float width, float height, float fontSize, bool bold, PpParagraphAlignment alignment, MsoTextOrientation orientation)
        {
            // The orientation sets the text direction of the new textbox; the text, size, weight
            // and alignment below apply to its whole text range.
            Shape shape = shapes.AddTextbox(orientation, left, top, width, height);
            TextRange textRange = shape.TextFrame.TextRange;
            textRange.Text = text;
            textRange.Font.Size = fontSize;
            textRange.Font.Bold = bold ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            textRange.ParagraphFormat.Alignment = alignment;
            return Tag(shape, tag);
        }

        public static Shape AddImage(this Shapes shapes, string tag, Bitmap image, float left, float top, float width, float height)
        {
            // PowerPoint takes pictures from files only.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            // The unique file name keeps concurrent calls from writing to the same file, and the
            // finally block deletes the file once AddPicture has returned or thrown.
            image.Save(file, ImageFormat.Png);
            try
            {
                // The two tri-states ask for a picture that is not linked to the file but saved in
                // the presentation, which is why the temp file can be deleted right afterwards.
                return Tag(shapes.AddPicture(file, MsoTriState.msoFalse, MsoTriState.msoTrue, left, top, width, height), tag);
            }
            finally
            {
                File.Delete(file);
            }
        }

        public static Shape AddGroup(this Shapes shapes, Shape[] members, string tag)
        {
            // The members are picked by name through Range and then grouped; the tag goes on the
            // new group, while each member keeps whatever tags it already had.
            Shape group = shapes.Range(members.Select(s => s.Name).ToArray()).Group();
            return Tag(group, tag);
        }

        public static IEnumerable<Shape> FindShapesByTag(this Shapes shapes, string tag)
        {
            // ToList reads the whole collection at once, so later changes to the slide's shapes,
            // such as deleting a match, do not change the returned list.
            return shapes.OfType<Shape>().Where(s => s.Tags[tag] == tag).ToList();
        }

        public static void TopIn(this Shape shape, Presentation presentation)
        {
            shape.Top = 0;
        }

        public static void CenterVerticallyIn(this Shape shape, Presentation presentation)
        {
            // Example: on a slide 540 points high, a shape 100 points high gets Top (540 - 100) /
            // 2 = 220.
            shape.Top = (presentation.PageSetup.SlideHeight - shape.Height) / 2;
        }

        public static void BottomIn(this Shape shape, Presentation presentation)
        {
            shape.Top = presentation.PageSetup.SlideHeight - shape.Height;
        }

        public static void LeftIn(this Shape shape, Presentation presentation)
        {
            shape.Left = 0;
        }

        public static void CenterHorizontallyIn(this Shape shape, Presentation presentation)
        {
            // A shape wider than the slide gets a negative Left, so it overhangs both sides
            // equally.
            shape.Left = (presentation.PageSetup.SlideWidth - shape.Width) / 2;
        }

        public static void RightIn(this Shape shape, Presentation presentation)
        {
            shape.Left = presentation.PageSetup.SlideWidth - shape.Width;
        }

        public static void MoveX(this Shape shape, float offset)
        {
            // Offsets are in points; a negative offset moves the shape left, as one in MoveY moves
            // it up.
            shape.Left += offset;
        }

        public static void MoveY(this Shape shape, float offset)
        {
            shape.Top += offset;
        }

        /// <summary>
        /// The distance from the shape's right edge to the slide's right edge.
        /// </summary>
        public static float GetRight(this Shape shape, Presentation presentation)
        {
            // Example: on a slide 960 wide, a shape at Left 800 with Width 100 gives 960 - 900 =
            // 60; a shape reaching past the edge gives a negative value.
            return presentation.PageSetup.SlideWidth - (shape.Left + shape.Width);
        }

        /// <summary>
        /// The distance from the shape's bottom edge to the slide's bottom edge.
        /// </summary>
        public static float GetBottom(this Shape shape, Presentation presentation)
        {
            return presentation.PageSetup.SlideHeight - (shape.Top + shape.Height);
        }

        private static Shape Tag(Shape shape, string tag)
        {
            shape.Tags.Add(tag, tag);
            return shape;
        }

        /// <summary>
        /// PowerPoint's colours are BGR-ordered integers.
        /// </summary>
        private static int ToRgb(Color color)
        {
            // Example: pure red (255, 0, 0) gives 255, and pure blue (0, 0, 255) gives 255 << 16 =
            // 16711680.
            return color.R | (color.G << 8) | (color.B << 16);
        }
    }
}

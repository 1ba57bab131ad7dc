// Plain stand-in for PowerPoint's interop (host program), decks held in memory: the plain deck
// file that stands for a .pptx. A person can write one by hand:
//
//   # comment
//   final false
//   tag IsAlrolinTutorial=1
//   slide
//   slide hidden
//   slide animations=2 tag Name=Value
//     tag Other=Value with spaces
//
// "final" and the "tag" lines before the first slide belong to the deck; each "slide" line adds a
// slide, with "hidden", "animations=N" (N on-click animations of the user's own, each one
// rectangle with one on-click effect) and a last "tag Name=Value"; the "tag" lines after a slide
// line belong to that slide. Saving writes the same back; other shapes are not kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    internal static class DeckFile
    {
        internal static Presentation Read(Application application, string fullName)
        {
            var presentation = new Presentation(application, fullName);
            Tags tags = presentation.Tags;
            string[] lines = File.ReadAllLines(fullName);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                try
                {
                    string word = NextWord(ref line);
                    if (word == "final")
                    {
                        presentation.Final = bool.Parse(line);
                    }
                    else if (word == "tag")
                    {
                        AddTag(tags, line);
                    }
                    else if (word == "slide")
                    {
                        tags = ReadSlide(presentation, line).Tags;
                    }
                    else
                    {
                        throw new FormatException("unknown line '" + word + "'");
                    }
                }
                catch (FormatException ex)
                {
                    throw new FormatException(fullName + ", line " + (i + 1) + ": " + ex.Message, ex);
                }
            }

            return presentation;
        }

        internal static void Write(Presentation presentation, string fullName)
        {
            var lines = new List<string> { "# stand-in deck", "final " + (presentation.Final ? "true" : "false") };
            lines.AddRange(TagLines(presentation.Tags, ""));
            foreach (Slide slide in presentation.Slides)
            {
                string line = "slide";
                if (slide.SlideShowTransition.Hidden == MsoTriState.msoTrue)
                {
                    line += " hidden";
                }

                int animations = slide.TimeLine.MainSequence.Cast<Effect>().Count(e => e.Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerOnPageClick);
                if (animations > 0)
                {
                    line += " animations=" + animations;
                }

                lines.Add(line);
                lines.AddRange(TagLines(slide.Tags, "  "));
            }

            File.WriteAllLines(fullName, lines);
        }

        private static Slide ReadSlide(Presentation presentation, string words)
        {
            Slide slide = presentation.Slides.Add(presentation.Slides.Count + 1, PpSlideLayout.ppLayoutBlank);
            while (words.Length > 0)
            {
                string word = NextWord(ref words);
                if (word == "hidden")
                {
                    slide.SlideShowTransition.Hidden = MsoTriState.msoTrue;
                }
                else if (word.StartsWith("animations=", StringComparison.Ordinal))
                {
                    int count = int.Parse(word.Substring("animations=".Length));
                    for (int i = 0; i < count; i++)
                    {
                        Shape shape = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 100, 100 + 40 * i, 200, 30);
                        slide.TimeLine.MainSequence.AddEffect(shape, MsoAnimEffect.msoAnimEffectFly);
                    }
                }
                else if (word == "tag")
                {
                    AddTag(slide.Tags, words);
                    words = "";
                }
                else
                {
                    throw new FormatException("unknown slide word '" + word + "'");
                }
            }

            return slide;
        }

        private static void AddTag(Tags tags, string nameAndValue)
        {
            int equals = nameAndValue.IndexOf('=');
            if (equals <= 0)
            {
                throw new FormatException("a tag is written Name=Value");
            }

            tags.Add(nameAndValue.Substring(0, equals).Trim(), nameAndValue.Substring(equals + 1));
        }

        private static IEnumerable<string> TagLines(Tags tags, string indent)
        {
            return Enumerable.Range(1, tags.Count).Select(i => indent + "tag " + tags.Name(i) + "=" + tags.Value(i));
        }

        /// <summary>
        /// Takes the first word off the text.
        /// </summary>
        private static string NextWord(ref string text)
        {
            int space = text.IndexOf(' ');
            string word = space < 0 ? text : text.Substring(0, space);
            text = space < 0 ? "" : text.Substring(space + 1).TrimStart();
            return word;
        }
    }
}

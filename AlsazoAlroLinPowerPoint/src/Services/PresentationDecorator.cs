/*
 * Adds and removes publication decorations on the active PowerPoint presentation, and reads and
 * writes the presentation tags that hold its ID, code and published state. Decorate first runs
 * Undecorate, then puts a grouped, animated banner showing the publication code on chosen slides,
 * then creates the information slides and fills them with tagged shapes. The information slide
 * shapes are added at the origin and then moved by Relayout, using a fixed layout table that the
 * static constructor builds. Every added shape or slide carries a tag, which is how Undecorate,
 * Relayout and the debugging helpers find them again. Decorate and Undecorate do nothing on a
 * published presentation unless forced.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Ninject;
using Alsazo.AlroLin.PowerPoint.Properties;
using Alsazo.AlroLin.PowerPoint.Utils;
using Alsazo.AlroLin.Presenter.Model;
using VerticalAlignment = System.Windows.Forms.VisualStyles.VerticalAlignment;
using HorizontalAlign = System.Windows.Forms.VisualStyles.HorizontalAlign;
using Presentation = Microsoft.Office.Interop.PowerPoint.Presentation;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;

using Vernacular;

#endregion

namespace Alsazo.AlroLin.PowerPoint.Services {
    public static class PresentationDecorator {
        /// <summary>
        /// Pairs an information slide's tag value with its insertion position. The position is
        /// 1-based among visible slides that are not already information slides; a negative value
        /// means the slide goes after the last visible slide.
        /// </summary>
        private class InfoSlideData {
            public int Index { get; private set; }
            public string TagValue { get; private set; }

            public InfoSlideData(int index, string tagValue) {
                Index = index;
                TagValue = tagValue;
            }
        }

        /// <summary>
        /// Times in seconds for the banner animation: it enters over 3 s, stays for a 7 s delay,
        /// then exits over 3 s.
        /// </summary>
        public const float FadeInDuration = 3;
        public const float AnimationTriggerDelayTime = 7;
        public const float FadeOutDuration = 3;

        /// <summary>
        /// Keys for presentation-level tags; SetIdAndCodeTag writes the ID and code, and the
        /// published key holds a timestamp.
        /// </summary>
        private const string IdTag = "AlroLin.Id";
        private const string CodeTag = "AlroLin.Code";
        /// <summary>
        /// Banner shapes are tagged under this key; the effect checks compare the shape's value for
        /// this key with the key itself.
        /// </summary>
        private const string CodeShapeTag = "AlroLin.Master.Slide.Code";
        private const string InfoSlideTagKey = "AlroLin.Information.Slide";
        private const string PublishedAtTagKey = "Alrolin.Presentation.IsPublished";
        private const string IsAlrolinTutorialKey = "IsAlrolinTutorial";

        /// <summary>
        /// PrintInfoSlideLayout finds these constants by reflection on fields whose names end in
        /// "Tag", so the suffix must stay.
        /// </summary>
        private const string InfoSlideBackgroundShapeTag = "AlroLin.Information.Slide.Background";
        private const string InfoSlideCodeShapeBackgroundTag = "AlroLin.Information.Slide.CodeBackground";
        private const string InfoSlideCodeShapeTag = "AlroLin.Information.Slide.Code";
        private const string InfoSlideTitleShapeTag = "AlroLin.Information.Slide.Title";
        private const string InfoSlideAppUrlShapeTag = "AlroLin.Information.Slide.PlayStoreUrl";
        private const string InfoSlideDescriptionShapeTag = "AlroLin.Information.Slide.Description";
        private const string InfoSlideLogoShapeTag = "AlroLin.Information.Slide.Icon";
        private const string InfoSlidePlayStoreIconShapeTag = "AlroLin.Information.Slide.PlayStoreIcon";
        private const string InfoSlideAppStoreIconShapeTag = "AlroLin.Information.Slide.AppStoreIcon";

        /// <summary>
        /// Order matters: Decorate handles these in array order, so the first slide is inserted at
        /// a position before the second is appended at the end.
        /// </summary>
        private static readonly InfoSlideData[] InfoSlides = new InfoSlideData[]
        {
            new InfoSlideData(2, "AlroLin.Information.Slide1"),
            new InfoSlideData(-1, "AlroLin.Information.Slide2"), //appended at the end

        };

        /// <summary>
        /// Holds SlideIndex + 1 values, not slide numbers; IsBannerSlide(Slide, bool) adds one
        /// before looking up.
        /// </summary>
        private static readonly int[] BannerIndex = new int[] { 2, 4, 7, 10, 15 };

        /// <summary>
        /// Always 2 here, the length of InfoSlides.
        /// </summary>
        public static int InfoSlideCount {
            get { return InfoSlides.Length; }
        }

        /// <summary>
        /// The configured insert position of the first entry (2), not the current index of any
        /// slide.
        /// </summary>
        public static int InfoSlideFirstIndex {
            get { return InfoSlides[0].Index; }
        }

        #region information slide's layout

        /// <summary>
        /// Describes a shape's final size, the slide edge or centre it is anchored to on each axis,
        /// and an offset from that anchor.
        /// </summary>
        private class LayoutInformation {
            public string Tag { get; set; }
            public float Width { get; set; }
            public float Height { get; set; }
            public HorizontalAlign HorizontalAlign { get; set; }
            public VerticalAlignment VerticalAlign { get; set; }
            public float HorizontalOffset { get; set; }
            public float VerticalOffset { get; set; }

            /// <summary>
            /// Size is set before anchoring, and the offsets are applied last, so they are relative
            /// to the anchored position. This matches how GetHorizontalOffset and GetVerticalOffset
            /// measure them.
            /// </summary>
            internal void ApplyTo(Presentation presentation, Shape shape) {
                shape.Width = Width;
                shape.Height = Height;
                // Any vertical value other than Top or Center is treated as bottom alignment.
                if (VerticalAlign == VerticalAlignment.Top)
                    shape.TopIn(presentation);
                else if (VerticalAlign == VerticalAlignment.Center)
                    shape.CenterVerticallyIn(presentation);
                else
                    shape.BottomIn(presentation);

                // Any horizontal value other than Left or Center is treated as right alignment.
                if (HorizontalAlign == HorizontalAlign.Left)
                    shape.LeftIn(presentation);
                else if (HorizontalAlign == HorizontalAlign.Center)
                    shape.CenterHorizontallyIn(presentation);
                else
                    shape.RightIn(presentation);

                shape.MoveX(HorizontalOffset);
                shape.MoveY(VerticalOffset);
            }
        }

        /// <summary>
        /// Keyed by shape tag. Relayout applies every entry, so each tag here must have a shape on
        /// the information slide.
        /// </summary>
        private static readonly Dictionary<string, LayoutInformation>  _infoSlideLayout = new Dictionary<string, LayoutInformation>();

        #endregion

        /// <summary>
        /// Each entry has the same form as the text PrintInfoSlideLayout writes, so its output can
        /// replace these lines. The full-slide background tag has no entry and keeps its original
        /// placement.
        /// </summary>
        static PresentationDecorator() {
            _infoSlideLayout.Add(InfoSlideCodeShapeBackgroundTag, new LayoutInformation { Tag = InfoSlideCodeShapeBackgroundTag, Height = 45.35937f, Width = 161.6331f, VerticalAlign = VerticalAlignment.Center, VerticalOffset = 14.7222f, HorizontalAlign = HorizontalAlign.Center, HorizontalOffset = -4.2323f } );
            _infoSlideLayout.Add(InfoSlideCodeShapeTag, new LayoutInformation { Tag = InfoSlideCodeShapeTag, Height = 55.73906f, Width = 294.4158f, VerticalAlign = VerticalAlignment.Center, VerticalOffset = 13.12094f, HorizontalAlign = HorizontalAlign.Center, HorizontalOffset = -2.019806f } );
            _infoSlideLayout.Add(InfoSlideTitleShapeTag, new LayoutInformation { Tag = InfoSlideTitleShapeTag, Height = 29.08f, Width = 320f, VerticalAlign = VerticalAlignment.Center, VerticalOffset = -42.85504f, HorizontalAlign = HorizontalAlign.Center, HorizontalOffset = -125f } );
            _infoSlideLayout.Add(InfoSlideAppUrlShapeTag, new LayoutInformation { Tag = InfoSlideAppUrlShapeTag, Height = 20.59921f, Width = 151.1287f, VerticalAlign = VerticalAlignment.Bottom, VerticalOffset = -22.672f, HorizontalAlign = HorizontalAlign.Right, HorizontalOffset = -14.01978f } );
            _infoSlideLayout.Add(InfoSlideDescriptionShapeTag, new LayoutInformation { Tag = InfoSlideDescriptionShapeTag, Height = 31.50472f, Width = 161.6331f, VerticalAlign = VerticalAlignment.Center, VerticalOffset = 51.23946f, HorizontalAlign = HorizontalAlign.Center, HorizontalOffset = -4.2323f } );
            _infoSlideLayout.Add(InfoSlideLogoShapeTag, new LayoutInformation { Tag = InfoSlideLogoShapeTag, Height = 46.5f, Width = 202.5001f, VerticalAlign = VerticalAlignment.Center, VerticalOffset = -47.75f, HorizontalAlign = HorizontalAlign.Center, HorizontalOffset = 140f } );
            _infoSlideLayout.Add(InfoSlidePlayStoreIconShapeTag, new LayoutInformation { Tag = InfoSlidePlayStoreIconShapeTag, Height = 40f, Width = 120f, VerticalAlign = VerticalAlignment.Bottom, VerticalOffset = -28f, HorizontalAlign = HorizontalAlign.Left, HorizontalOffset = 19.80472f } );
            _infoSlideLayout.Add(InfoSlideAppStoreIconShapeTag, new LayoutInformation { Tag = InfoSlideAppStoreIconShapeTag, Height = 40f, Width = 120f, VerticalAlign = VerticalAlignment.Bottom, VerticalOffset = -28f, HorizontalAlign = HorizontalAlign.Left, HorizontalOffset = 160f } );


        }

        #region tag reader/writer

        public static string GetCode(Presentation presentation) {
            return presentation.Tags[CodeTag];
        }

        public static string GetId(Presentation presentation) {
            return presentation.Tags[IdTag];
        }

        /// <summary>
        /// Matches the tag value on each slide and returns the first match, or null when no slide
        /// carries it.
        /// </summary>
        public static Slide GetInfoSlide(Presentation presentation, string infoSlideTagValue) {
            //we can not use InfoSlideFirstIndex because there may be several Alrolin.Information.Slide2 added before the last slide
            return presentation.Slides.OfType<Slide>().FirstOrDefault(s => s.Tags[InfoSlideTagKey] == infoSlideTagValue);
        }

        /// <summary>
        /// The parameterless overloads in this region act on the active presentation from the
        /// service container.
        /// </summary>
        public static void MarkAsPublished() {
            MarkAsPublished(ThisAddIn.Services.Get<IPowerPoint>().ActivePresentation);
        }

        /// <summary>
        /// Stores the current local time in invariant format as the published marker, then sets
        /// Final so PowerPoint treats the file as final.
        /// </summary>
        public static void MarkAsPublished(this Presentation presentation) {
            presentation.Tags.Add(PublishedAtTagKey, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            presentation.Final = true;
        }

        public static void MarkAsUnpublished() {
            MarkAsUnpublished(ThisAddIn.Services.Get<IPowerPoint>().ActivePresentation);
        }

        /// <summary>
        /// Returns early when there is no marker. Otherwise it clears Final and deletes the
        /// timestamp tag, which is the reverse of MarkAsPublished.
        /// </summary>
        public static void MarkAsUnpublished(this Presentation presentation) {
            if (!presentation.IsPublished())
                return;

            presentation.Final = false;
            presentation.Tags.Delete(PublishedAtTagKey);
        }

        /// <summary>
        /// Any non-whitespace value counts as published; the timestamp is never parsed.
        /// </summary>
        public static bool IsPublished(this Presentation presentation) {
            return !string.IsNullOrWhiteSpace(presentation.Tags[PublishedAtTagKey]);
        }

        /// <summary>
        /// Any non-whitespace value under the tutorial key counts as true.
        /// </summary>
        public static bool IsAlrolinTutorial(this Presentation presentation) {
            var value = presentation.Tags[IsAlrolinTutorialKey];
            return !string.IsNullOrWhiteSpace(value);
        }

        public static bool IsPublished() {
            return ThisAddIn.Services.Get<IPowerPoint>().ActivePresentation.IsPublished();
        }

        #region id/code

        public static void SetIdAndCodeTag(Publication publication) {
            SetIdAndCodeTag(ThisAddIn.Services.Get<IPowerPoint>().ActivePresentation, publication.Id, publication.Code);
        }

        public static void SetIdAndCodeTag(this Presentation presentation, string id, string code) {
            presentation.Tags.Add(IdTag, id);
            presentation.Tags.Add(CodeTag, code);
        }

        /// <summary>
        /// Keeps the ID and code on published or final presentations, and deletes only the tags
        /// that hold a value.
        /// </summary>
        public static void DeleteIdAndCodeTag(this Presentation presentation) {
            if (presentation.IsPublished() || presentation.Final)
                return;

            if (!string.IsNullOrEmpty(presentation.Tags[IdTag]))
                presentation.Tags.Delete(IdTag);

            if (!string.IsNullOrEmpty(presentation.Tags[CodeTag]))
                presentation.Tags.Delete(CodeTag);
        }
        #endregion

        #endregion

        /// <summary>
        /// Returns null when the presentation is published and force is false. Otherwise it returns
        /// the transaction, which is built before any change is made.
        /// </summary>
        public static UnsafeTransaction Decorate(Publication publication, bool force = false) {
            if (IsPublished() && !force)
                return null;

            Presentation presentation = ThisAddIn.Services.Get<IPowerPoint>().ActivePresentation;
            var transaction = new UnsafeTransaction(presentation);

            // Forced, because the published check has already passed or been overridden above, so
            // earlier banners and information slides are always cleared before new ones are added.
            Undecorate(true);

            float slideWidth = presentation.PageSetup.SlideWidth;
            float slideHeight = presentation.PageSetup.SlideHeight;

            // The array is taken before any information slide is inserted, so banner choice uses
            // the original slide order. The fallback in IsBannerSlide indexes this array by
            // SlideIndex.
            Slide[] allSlides = presentation.Slides.OfType<Slide>().ToArray();
            foreach (Slide slide in allSlides.Where(slide => IsBannerSlide(allSlides, slide)))
                DecorateWithBanner(publication, slide, slideWidth, slideHeight);

            // Runs after the banners, so the new information slides never get a banner themselves.
            foreach (var infoSlideData in InfoSlides)
                SetupInfoSlide(publication.Code, presentation, infoSlideData);

            return transaction;
        }

        /// <summary>
        /// Skips the undo-entry call when Is2007 is set. Otherwise the deletions start a separate
        /// undo step.
        /// </summary>
        public static void Undecorate(bool force = false) {
            if (IsPublished() && !force)
                return;

            IPowerPoint power = ThisAddIn.Services.Get<IPowerPoint>();
            if (!power.Is2007)
                power.Application.StartNewUndoEntry();

            Presentation presentation = power.ActivePresentation;
            // Deletes banner shapes on every slide and on the slide master.
            foreach (Shape shape in GetCodeShapes(presentation))
                shape.Delete();

            foreach (var infoSlideData in InfoSlides) {
                Slide infoSlide = GetInfoSlide(presentation, infoSlideData.TagValue);
                if (infoSlide != null)
                    infoSlide.Delete();
            }
        }

        #region code shape

        /// <summary>
        /// Places the banner in the bottom-right corner. For a 960×540 slide, the white strip is at
        /// (518, 500) with size 442×40, and the rounded code box is at (835, 505). The label, box
        /// and code text are grouped so that one tag and one animation cover them all.
        /// </summary>
        private static void DecorateWithBanner(Publication publication, Slide slide, float width, float height) {
            Shape codeShape = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, CodeShapeTag, width - 442, height - 40, 442, 40, Color.White, Color.White, false);
            Shape codeLabelShape = slide.Shapes.AddTextShape(CodeShapeTag, Catalog.GetString("Download now with Alrolin ID"), width - 625, height - 35, 500, 50, 20, true, PpParagraphAlignment.ppAlignRight, MsoTextOrientation.msoTextOrientationHorizontal);
            Shape codeBoxShape = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRoundedRectangle, CodeShapeTag, width - 125, height - 35, 120, 30, Color.Black, Color.White, true);
            Shape codeTextShape = slide.Shapes.AddTextShape(CodeShapeTag, publication.Code, width - 125, height - 42, 120, 50, 30, true, PpParagraphAlignment.ppAlignCenter, MsoTextOrientation.msoTextOrientationHorizontal);

            Shape group = slide.Shapes.AddGroup(new[] { codeShape, codeLabelShape, codeTextShape, codeBoxShape }, CodeShapeTag);
            AddFadeInFadeOutAnimation(slide, group);
        }
        #region code shape's animateion stuff

        /// <summary>
        /// Adds an entrance effect flying in from below, triggered with the previous effect, over
        /// FadeInDuration. It then adds an exit effect after the previous one, with a 7 s delay,
        /// over FadeOutDuration. Index -1 appends both to the end of the main sequence. Any COM
        /// error is swallowed, so the banner stays without animation.
        /// </summary>
        private static void AddFadeInFadeOutAnimation(Slide slide, Shape codeShape) {
            try {
                TimeLine timeline = slide.TimeLine;
                Sequence sequence = timeline.MainSequence;

                Effect fadeIn = sequence.AddEffect(codeShape, MsoAnimEffect.msoAnimEffectFly, MsoAnimateByLevel.msoAnimateLevelNone, MsoAnimTriggerType.msoAnimTriggerWithPrevious, -1);
                fadeIn.EffectParameters.Direction = MsoAnimDirection.msoAnimDirectionDown;
                fadeIn.Timing.Duration = FadeInDuration;

                Effect fadeOut = sequence.AddEffect(codeShape, MsoAnimEffect.msoAnimEffectFly, MsoAnimateByLevel.msoAnimateLevelNone, MsoAnimTriggerType.msoAnimTriggerAfterPrevious, -1);
                fadeOut.Exit = MsoTriState.msoTrue;
                fadeOut.EffectParameters.Direction = MsoAnimDirection.msoAnimDirectionDown;
                fadeOut.Timing.Duration = FadeOutDuration;
                fadeOut.Timing.TriggerDelayTime = AnimationTriggerDelayTime;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Gathers effects from the interactive sequences and the main sequence, then splits them
        /// by whether the animated shape carries the banner tag value. Returns true only when there
        /// is at least one banner effect and no other effect; any error yields false.
        /// </summary>
        public static bool HasAlrolinAnimationsAndNoUserAnimations(Slide slide) {
            try {
                var sequences = slide.TimeLine.InteractiveSequences.OfType<Sequence>().ToList();
                sequences.Add(slide.TimeLine.MainSequence);

                Effect[] effects = sequences.SelectMany(s => s.OfType<Effect>()).ToArray();
                Effect[] codeEffects = effects.Where(e => e.Shape.Tags[CodeShapeTag] == CodeShapeTag).ToArray();
                Effect[] userEffects = effects.Except(codeEffects).ToArray();

                return codeEffects.Any() && !userEffects.Any();
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// True when any effect animates a shape without the banner tag value. On error it returns
        /// false, so the slide counts as having no user animations.
        /// </summary>
        public static bool HasUserAnimations(Slide slide) {
            try {
                var sequences = slide.TimeLine.InteractiveSequences.OfType<Sequence>().ToList();
                sequences.Add(slide.TimeLine.MainSequence);

                Effect[] effects = sequences.SelectMany(s => s.OfType<Effect>()).ToArray();
                Effect[] userEffects = effects.Where(e => e.Shape.Tags[CodeShapeTag] != CodeShapeTag).ToArray();

                return userEffects.Any();
            }
            catch (Exception) {
                return false;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// A slide gets a banner when it is at a banner position and has no user animations.
        /// Otherwise it takes the banner from the previous slide, when that slide is at a banner
        /// position but was rejected for its own animations. Example: slide 3 has user animations
        /// and is skipped, so slide 4 gets the banner. This fallback path does not check the
        /// slide's own animations.
        /// </summary>
        private static bool IsBannerSlide(Slide[] allSlides, Slide slide) {
            if (IsBannerSlide(slide, true))
                return true;

            // Slide 1 has no previous slide; this check also keeps the array index below from
            // becoming -1.
            if (slide.SlideIndex <= 1)
                return false;

            // SlideIndex is 1-based, so the previous slide sits at array index SlideIndex - 2.
            Slide previousSlide = allSlides[slide.SlideIndex - 2];
            if (!IsBannerSlide(previousSlide, false))
                return false;

            return !IsBannerSlide(previousSlide, true);
        }
        private static bool IsBannerSlide(Slide slide, bool checkUserAnimations) {
            // The banner slides are 3, 6, 9 and 14, plus every slide where SlideIndex + 1 is a
            // multiple of 10 (9, 19, 29...). Slide 1 is excluded even though 2 is in BannerIndex.
            bool isBannerSlide = (slide.SlideIndex > 1 && BannerIndex.Contains(slide.SlideIndex + 1)) || (slide.SlideIndex + 1) % 10 == 0;
            return (isBannerSlide && (!checkUserAnimations || !HasUserAnimations(slide)));
        }

        #region information slide

        /// <summary>
        /// Searches each slide and also the slide master, so banner shapes on the master are
        /// removed too.
        /// </summary>
        private static IEnumerable<Shape> GetCodeShapes(Presentation presentation) {
            return presentation.Slides.OfType<Slide>().SelectMany(s => s.Shapes.FindShapesByTag(CodeShapeTag)).Union(presentation.SlideMaster.Shapes.FindShapesByTag(CodeShapeTag));
        }

        /// <summary>
        /// Reuses a slide that already carries the tag value. Otherwise it computes where to insert
        /// a new one.
        /// </summary>
        private static Slide GetOrCreateInfoSlide(Presentation presentation, InfoSlideData infoSlideData) {
            Slide infoSlide = GetInfoSlide(presentation, infoSlideData.TagValue);
            if (infoSlide == null) {
                //calculate index: since hidden slides may count, we need to use non-Hidden slides for counting
                var nonHiddenSlides = presentation.Slides.Cast<Slide>().Where(slide => !slide.IsHidden());
                int insertIndex = 0;
                if (infoSlideData.Index < 0)
                    insertIndex = nonHiddenSlides.Last().SlideIndex + 1;
                else {
                    //ignore all slide which are already Alrolin Information slides
                    var filteredSlides = nonHiddenSlides.Where(slide => slide.Tags == null || string.IsNullOrWhiteSpace(slide.Tags[InfoSlideTagKey]));
                    // Takes the slide at the (Index-1)th place and inserts before it. Example:
                    // Index 2, with slides 1 visible, 2 hidden and 3 visible, gives the list [1,
                    // 3], so the new slide goes in at 3. Fewer qualifying slides makes ElementAt
                    // throw, which is caught upstream.
                    insertIndex = filteredSlides.ElementAt(infoSlideData.Index - 1).SlideIndex;
                }

                infoSlide = presentation.Slides.Add(insertIndex, PpSlideLayout.ppLayoutBlank);
                // Tagged at once so that GetInfoSlide and Undecorate can find it later.
                infoSlide.Tags.Add(InfoSlideTagKey, infoSlideData.TagValue);
            }
            return infoSlide;
        }

        /// <summary>
        /// Adds every shape at the origin with its layout size, then lets Relayout move it into
        /// place. The background covers the full slide and has no layout entry. Decorate deletes
        /// earlier information slides first, so the slide here is normally new.
        /// </summary>
        private static void SetupInfoSlide(string code, Presentation presentation, InfoSlideData infoSlideData) {
            try {
                Slide infoSlide = GetOrCreateInfoSlide(presentation, infoSlideData);

                //background
                infoSlide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, InfoSlideBackgroundShapeTag, 0, 0, presentation.PageSetup.SlideWidth, presentation.PageSetup.SlideHeight, Color.Black, Color.White, false);

                //title
                infoSlide.Shapes.AddTextShape(InfoSlideTitleShapeTag, Catalog.GetString("This presentation is available via"), 0, 0, _infoSlideLayout[InfoSlideTitleShapeTag].Width, _infoSlideLayout[InfoSlideTitleShapeTag].Height, 18, false, PpParagraphAlignment.ppAlignRight, MsoTextOrientation.msoTextOrientationHorizontal);

                //logo
                infoSlide.Shapes.AddImage(InfoSlideLogoShapeTag, Resources.AlroLin_Logo_RZ_black, 0, 0, _infoSlideLayout[InfoSlideLogoShapeTag].Width, _infoSlideLayout[InfoSlideLogoShapeTag].Height);

                //code
                infoSlide.Shapes.AddShape(MsoAutoShapeType.msoShapeRoundedRectangle, InfoSlideCodeShapeBackgroundTag, 0, 0, _infoSlideLayout[InfoSlideCodeShapeBackgroundTag].Width, _infoSlideLayout[InfoSlideCodeShapeBackgroundTag].Height, Color.Black, Color.White, true);
                // The code text is drawn at 40 pt over the rounded code background, and Relayout
                // positions the two separately.
                infoSlide.Shapes.AddTextShape(InfoSlideCodeShapeTag, code, 0, 0, _infoSlideLayout[InfoSlideCodeShapeTag].Width, _infoSlideLayout[InfoSlideCodeShapeTag].Height, 40, true, PpParagraphAlignment.ppAlignCenter, MsoTextOrientation.msoTextOrientationHorizontal);

                //info text
                infoSlide.Shapes.AddTextShape(InfoSlideDescriptionShapeTag, Catalog.GetString("Alrolin ID"), 0, 0, _infoSlideLayout[InfoSlideDescriptionShapeTag].Width, _infoSlideLayout[InfoSlideDescriptionShapeTag].Height, 11, false, PpParagraphAlignment.ppAlignCenter, MsoTextOrientation.msoTextOrientationHorizontal);

                //market icons
                infoSlide.Shapes.AddImage(InfoSlidePlayStoreIconShapeTag, Resources.playstore_badge, 0, 0, _infoSlideLayout[InfoSlidePlayStoreIconShapeTag].Width, _infoSlideLayout[InfoSlidePlayStoreIconShapeTag].Height);
                infoSlide.Shapes.AddImage(InfoSlideAppStoreIconShapeTag, Resources.appstore_badge, 0, 0, _infoSlideLayout[InfoSlideAppStoreIconShapeTag].Width, _infoSlideLayout[InfoSlideAppStoreIconShapeTag].Height);

                //app url
                infoSlide.Shapes.AddTextShape(InfoSlideAppUrlShapeTag, Catalog.GetString("http://presenter-app.example"), 0, 0, _infoSlideLayout[InfoSlideAppUrlShapeTag].Width, _infoSlideLayout[InfoSlideAppUrlShapeTag].Height, 11, false, PpParagraphAlignment.ppAlignCenter, MsoTextOrientation.msoTextOrientationHorizontal);

                // Relayout needs one shape for each layout tag; a missing one throws and is caught
                // below.
                Relayout(presentation, infoSlide);
            }
            catch (Exception) {
                    // If something goes wrong in the decoration process just show the presentation without the Info-Slide
                    // better show the presentation than completly breaking
            }
        }

        #region layout sudo

        //call this method while debugging to add / update info slide and to update layout
        public static void InsertInfoSlideForDebugging(Presentation presentation) {
            // Runs the full setup with a fixed sample code instead of a publication.
            foreach (var infoSlideData in InfoSlides)
                SetupInfoSlide("999999", presentation, infoSlideData);
        }

        //call this method while debugging to update info slide layout
        public static void MakeLayoutForDebugging(Presentation presentation) {
            // Stops at the first missing information slide, so any later ones are skipped as well.
            foreach (Slide infoSlide in InfoSlides.Select(infoSlideData => GetInfoSlide(presentation, infoSlideData.TagValue))) {
                if (infoSlide == null)
                    return;

                Relayout(presentation, infoSlide);
            }
        }

        private static void Relayout(Presentation presentation, Slide infoSlide) {
            // Uses the first shape for each tag, and First throws when a tag has no shape.
            foreach (LayoutInformation layout in _infoSlideLayout.Values) {
                Shape shape = infoSlide.Shapes.FindShapesByTag(layout.Tag).First();

                layout.ApplyTo(presentation, shape);
            }
        }

        /// <summary>
        /// Writes one snippet per tagged shape to the trace output, in the same form as the static
        /// constructor's entries. Each snippet uses the shape's current size and offsets measured
        /// back from its configured anchor.
        /// </summary>
        public static void PrintInfoSlideLayout(Presentation presentation) {
            foreach (Slide infoSlide in InfoSlides.Select(infoSlideData => GetInfoSlide(presentation, infoSlideData.TagValue))) {
                if (infoSlide == null)
                    return;

                // GetValue(null) works because these constants are static fields. IdTag and
                // CodeTag also match the suffix filter but are dropped below because they have no
                // layout entry.
                var shapeTags = typeof(PresentationDecorator).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Where(f => f.Name.EndsWith("Tag")).Select(f => new { FieldName = f.Name, FieldValue = f.GetValue(null).ToString() }).ToArray();
                // Keeps only tags that have both a shape on this slide and an entry in the layout
                // table.
                var layouts = shapeTags.Select(t => new { Tag = t.FieldName, Shape = infoSlide.Shapes.FindShapesByTag(t.FieldValue).FirstOrDefault(), CurrentLayout = _infoSlideLayout.ContainsKey(t.FieldValue) ? _infoSlideLayout[t.FieldValue] : null }).Where(t => t.Shape != null && t.CurrentLayout != null).ToArray();

                foreach (var t in layouts) {
                    Shape shape = t.Shape;
                    string tag = t.Tag;

                    // Invariant culture keeps a dot as the decimal separator, so the numbers work
                    // as C# float literals. The field name, not its value, is printed so that the
                    // snippet refers to the constant.
                    string entry = string.Format(@"
                _infoSlideLayout.Add({0}, new LayoutInformation
                {{
                    Tag = {0},
                    Height = {1}f,
                    Width = {2}f,
                    VerticalAlign = VerticalAlignment.{3},
                    VerticalOffset = {4}f,
                    HorizontalAlign = HorizontalAlign.{5},
                    HorizontalOffset = {6}f
                }});", tag, shape.Height.ToString(CultureInfo.InvariantCulture), shape.Width.ToString(CultureInfo.InvariantCulture), t.CurrentLayout.VerticalAlign, GetVerticalOffset(presentation, shape, t.CurrentLayout).ToString(CultureInfo.InvariantCulture), t.CurrentLayout.HorizontalAlign, GetHorizontalOffset(presentation, shape, t.CurrentLayout).ToString(CultureInfo.InvariantCulture));
                    // Emits the snippet through trace output rather than changing the layout
                    // table.
                    System.Diagnostics.Trace.WriteLine(entry);
                }
            }
        }

        /// <summary>
        /// Reverses ApplyTo's horizontal step. For Center, a slide 720 wide with a shape 320 wide
        /// at Left 75 gives 75 + (320 - 720) / 2 = -125, the title's stored offset.
        /// </summary>
        private static float GetHorizontalOffset(Presentation presentation, Shape shape, LayoutInformation layout) {
            if (layout.HorizontalAlign == HorizontalAlign.Center) {
                return shape.Left + (shape.Width - presentation.PageSetup.SlideWidth) / 2;
            }

            if (layout.HorizontalAlign == HorizontalAlign.Left)
                return shape.Left;

            // Right alignment stores the negated result of GetRight.
            return shape.GetRight(presentation) * -1;
        }

        /// <summary>
        /// The vertical version of GetHorizontalOffset: Center measures from the vertically centred
        /// position, Top returns Top, and the bottom case stores the negated GetBottom result.
        /// </summary>
        private static float GetVerticalOffset(Presentation presentation, Shape shape, LayoutInformation layout) {
            if (layout.VerticalAlign == VerticalAlignment.Center) {
                return shape.Top + (shape.Height - presentation.PageSetup.SlideHeight) / 2;
            }

            if (layout.VerticalAlign == VerticalAlignment.Top)
                return shape.Top;

            return shape.GetBottom(presentation) * -1;
        }

        #endregion

        #endregion
    }
}

/*
 * Checks PresentationDecorator on decks built from text lines. It covers where Decorate puts code
 * banners and the two info slides, the positions of their shapes, that Undecorate restores the
 * original deck, and when the id and code tags survive DeleteIdAndCodeTag. Every slide carries an
 * N tag, so it can still be found after inserted info slides shift the indexes.
 */
using System.Linq;
using Alsazo.AlroLin.PowerPoint.Services;
using Alsazo.AlroLin.PowerPoint.Utils;
using Alsazo.AlroLin.Presenter.Model;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;
using Presentation = Microsoft.Office.Interop.PowerPoint.Presentation;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;

namespace Alsazo.AlroLin.PowerPoint.Tests
{
    public class PresentationDecoratorTests
    {
        /// <summary>
        /// Tag that marks a banner shape on a slide.
        /// </summary>
        private const string BannerTag = "AlroLin.Master.Slide.Code";

        /// <summary>
        /// Finds a slide by its N tag. Single throws if no slide, or more than one, has that
        /// number.
        /// </summary>
        private static Slide Numbered(Presentation deck, int number)
        {
            return deck.Slides.OfType<Slide>().Single(s => s.Tags["N"] == number.ToString());
        }

        [Fact]
        public void Decorate_PlacesBannersAndLaidOutInfoSlides_AndUndecorateRemovesThem()
        {
            // Ten slides; slide 6 has the user's own animation and slide 10 is hidden.
            Presentation deck = AddIn.Open(Enumerable.Range(1, 10)
                .Select(n => "slide" + (n == 6 ? " animations=1" : n == 10 ? " hidden" : "") + " tag N=" + n).ToArray());
            try
            {
                PresentationDecorator.Decorate(new Publication { Code = "123456" }, true);

                // Banners go on slides 3, 6 and 9; slide 6 is animated, so slide 7 takes its banner.
                Assert.Equal(new[] { "3", "7", "9" }, deck.Slides.OfType<Slide>()
                    .Where(s => s.Shapes.FindShapesByTag(BannerTag).Any()).Select(s => s.Tags["N"]));
                // Slide 3 has only the banner animated, slide 6 has a user animation, and slide 1
                // has no banner.
                Assert.True(PresentationDecorator.HasAlrolinAnimationsAndNoUserAnimations(Numbered(deck, 3)));
                Assert.False(PresentationDecorator.HasAlrolinAnimationsAndNoUserAnimations(Numbered(deck, 6)));
                Assert.False(PresentationDecorator.HasAlrolinAnimationsAndNoUserAnimations(Numbered(deck, 1)));

                // The first info slide takes the second visible place, the last follows slide 9,
                // the last visible one.
                Slide first = PresentationDecorator.GetInfoSlide(deck, "AlroLin.Information.Slide1");
                Slide last = PresentationDecorator.GetInfoSlide(deck, "AlroLin.Information.Slide2");
                Assert.Equal(2, first.SlideIndex);
                Assert.Equal(Numbered(deck, 9).SlideIndex + 1, last.SlideIndex);
                // The ten original slides plus the two info slides.
                Assert.Equal(12, deck.Slides.Count);

                Shape code = first.Shapes.FindShapesByTag("AlroLin.Information.Slide.Code").Single();
                Assert.Equal("123456", code.TextFrame.TextRange.Text);
                // Compared to two decimal places. The expected left works out to about 210.77.
                Assert.Equal((720 - 294.4158) / 2 - 2.019806, code.Left, 2);
                // The expected top works out to about 255.25.
                Assert.Equal((540 - 55.73906) / 2 + 13.12094, code.Top, 2);
                Shape url = last.Shapes.FindShapesByTag("AlroLin.Information.Slide.PlayStoreUrl").Single();
                // About 554.85 for the left; the top below is about 496.73.
                Assert.Equal(720 - 151.1287 - 14.01978, url.Left, 2);
                Assert.Equal(540 - 20.59921 - 22.672, url.Top, 2);

                PresentationDecorator.Undecorate(true);

                // Exactly ten slides remain, in their first order, so both info slides are gone.
                Assert.Equal(Enumerable.Range(1, 10).Select(n => n.ToString()), deck.Slides.OfType<Slide>().Select(s => s.Tags["N"]));
                Assert.DoesNotContain(deck.Slides.OfType<Slide>(), s => s.Shapes.FindShapesByTag(BannerTag).Any());
            }
            finally
            {
                deck.Close();
            }
        }

        [Fact]
        public void IdAndCodeTags_AreKeptOnlyOnAPublishedOrFinalDeck()
        {
            Presentation deck = AddIn.Open("slide");
            try
            {
                deck.SetIdAndCodeTag("id", "111111");
                // While the deck is final, DeleteIdAndCodeTag leaves the tags in place.
                deck.Final = true;
                deck.DeleteIdAndCodeTag();
                Assert.Equal("111111", PresentationDecorator.GetCode(deck));

                deck.Final = false;
                // MarkAsPublished sets Final too, so the tags survive the delete that follows.
                deck.MarkAsPublished();
                Assert.True(deck.IsPublished() && deck.Final);
                deck.DeleteIdAndCodeTag();
                Assert.Equal("id", PresentationDecorator.GetId(deck));

                // MarkAsUnpublished clears both flags, so the next delete removes the tags and
                // both getters return "".
                deck.MarkAsUnpublished();
                Assert.False(deck.IsPublished() || deck.Final);
                deck.DeleteIdAndCodeTag();
                Assert.Equal("", PresentationDecorator.GetId(deck));
                Assert.Equal("", PresentationDecorator.GetCode(deck));
            }
            finally
            {
                deck.Close();
            }
        }
    }
}

/*
 * Drives the shared add-in through opening decks and running slide shows. It checks the results
 * through the add-in's private started publication, the deck tags, Parse Server records and hub
 * calls. OpenStarted adds the "final true" line and an id tag, then waits until the add-in has
 * taken up that publication, so later steps act on a started deck. Slides are found by their N tag
 * rather than their index, because decorating inserts slides.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Alsazo.AlroLin.PowerPoint.Services;
using Alsazo.AlroLin.Presenter.Model;
using Alsazo.AlroLin.Presenter.Services;
using Microsoft.Office.Interop.PowerPoint;
using Ninject;
using Xunit;
using Presentation = Microsoft.Office.Interop.PowerPoint.Presentation;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;

namespace Alsazo.AlroLin.PowerPoint.Tests
{
    public class OpenAndSlideShowTests
    {
        /// <summary>
        /// The publication the slide show is reported for.
        /// </summary>
        private static Publication Started
        {
            // Reads the _publication field of whatever service the kernel returns for
            // IPrepareThePublicationForStart.
            get { return AddIn.Private<Publication>(AddIn.Services.Get<IPrepareThePublicationForStart>(), "_publication"); }
        }

        private static async Task<Presentation> OpenStarted(Publication publication, params string[] lines)
        {
            Presentation deck = AddIn.Open(new[] { "final true", "tag AlroLin.Id=" + publication.Id }.Concat(lines).ToArray());
            // Waits for this exact publication, not one left over from an earlier test.
            Assert.True(await AddIn.Eventually(() => Started?.Id == publication.Id));
            return deck;
        }

        [Fact]
        public async Task Opening_FindsAFinalDecksPublicationByIdOrCode_ClearsAnUnpublishedCopy_AndStartsTheTutorial()
        {
            Publication byId = await AddIn.Published(1);
            Presentation deck = await OpenStarted(byId, "slide");
            // The deck found by its id tag opens as final.
            Assert.True(deck.Final);
            deck.Close();

            Publication byCode = await AddIn.Published(1);
            deck = AddIn.Open("final true", "tag AlroLin.Code=" + byCode.Code, "slide");
            // A code tag on its own also leads to the publication.
            Assert.True(await AddIn.Eventually(() => Started?.Id == byCode.Id));
            deck.Close();

            // This deck is not marked final, so opening it removes both tags, and GetId and
            // GetCode then read "".
            deck = AddIn.Open("tag AlroLin.Id=" + byId.Id, "tag AlroLin.Code=" + byId.Code, "slide");
            Assert.Equal("", PresentationDecorator.GetId(deck));
            Assert.Equal("", PresentationDecorator.GetCode(deck));
            deck.Close();

            deck = AddIn.Open("tag IsAlrolinTutorial=1", "slide", "slide");
            // The tutorial tag makes the add-in start a slide show by itself.
            Assert.True(await AddIn.Eventually(() => deck.SlideShowWindow != null));
            deck.Close();
        }

        [Fact]
        public async Task SlideShow_SendsEachNewVisibleSlide_AndRaisesButNeverLowersMaxSlideShown()
        {
            Publication publication = await AddIn.Published(4);
            // Stored as completed first, so the last check shows that the slide show's updates
            // leave the flag set.
            publication.IsUploadCompleted = true;
            await AddIn.Services.Get<IUpdateThePublication>().Update(publication);
            Presentation deck = await OpenStarted(publication, "slide", "slide hidden", "slide", "slide");
            try
            {
                SlideShowView view = deck.SlideShowSettings.Run().View;
                // Each send runs on its own, so the next move waits until the hub has the last one,
                // as a presenter's moves are apart.
                Action[] moves = { view.Next, view.Next, view.Previous };
                // Slide 1 is visible index 0, hidden slide 2 is skipped, and slides 3 and 4 are 1
                // and 2. So the moves give 0>1, 1>2 and 2>1, and only the last three recorded
                // calls are compared.
                for (int i = 0; i < moves.Length; i++)
                {
                    moves[i]();
                    // Length > i needs at least i + 1 calls. The lambda reads the shared loop
                    // variable i only during this iteration's wait.
                    Assert.True(await AddIn.Eventually(() => AddIn.HubCalls("SlideChange", publication.Id).Length > i));
                }

                // Visible indexes: the hidden second slide is not counted.
                Assert.Equal(new[] { "0>1", "1>2", "2>1" }, AddIn.HubCalls("SlideChange", publication.Id)
                    .Select(c => c["FromSlide"] + ">" + c["ToSlide"]).Reverse().Take(3).Reverse());
                // Going back to index 1 leaves MaxSlideShown at the highest index reached, which
                // is 2.
                Assert.True(await AddIn.Eventually(async () => (int)(await AddIn.StoredPublication(publication.Id))["MaxSlideShown"] == 2));
                // The MaxSlideShown updates must not clear the upload flag.
                Assert.True((bool)(await AddIn.StoredPublication(publication.Id))["IsUploadCompleted"]);
            }
            finally
            {
                deck.Close();
            }
        }

        [Fact]
        public async Task AFastBuild_SkipsASlideWithOnlyTheBanner_NotOneWithTheUsersAnimation()
        {
            Publication publication = await AddIn.Published(1);
            Presentation deck = await OpenStarted(publication, Enumerable.Range(1, 7)
                .Select(n => "slide" + (n == 6 ? " animations=1" : "") + " tag N=" + n).ToArray());
            try
            {
                // Banners on slides 3 and 7 (slide 6 has its own animation).
                PresentationDecorator.Decorate(publication, true);
                // Decoration added info slides, so slides below are found by their N tag, not by
                // index.
                SlideShowView view = deck.SlideShowSettings.Run().View;

                view.GotoSlide(deck.Slides.OfType<Slide>().Single(s => s.Tags["N"] == "3").SlideIndex);
                // Slide 3 holds only the banner's animation, so Next skips past it and lands on
                // slide 4.
                view.Next();
                Assert.Equal("4", view.Slide.Tags["N"]);

                view.GotoSlide(deck.Slides.OfType<Slide>().Single(s => s.Tags["N"] == "6").SlideIndex);
                // Slide 6's own animation uses up this Next, so the view stays on slide 6.
                view.Next();
                Assert.Equal("6", view.Slide.Tags["N"]);
            }
            finally
            {
                deck.Close();
            }
        }
    }
}

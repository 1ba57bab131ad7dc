/*
 * Runs PublicationProcess's publishing steps one at a time through reflection against the shared
 * add-in, with a recording progress object bound in place of the window. It publishes a five-slide
 * deck with one hidden slide, then checks the six-digit code, the deck's tags, banners and info
 * slides, the six slides stored on Parse Server, the progress values, and the SlideContentChange
 * calls at the hub. Finally it looks the publication up again and checks that it is found and
 * reset rather than created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Alsazo.AlroLin.PowerPoint.Services;
using Alsazo.AlroLin.PowerPoint.Utils;
using Alsazo.AlroLin.Presenter.Model;
using Alsazo.AlroLin.Presenter.Services;
using Alsazo.AlroLin.Tests;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using Ninject;
using Xunit;
using Presentation = Microsoft.Office.Interop.PowerPoint.Presentation;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;

namespace Alsazo.AlroLin.PowerPoint.Tests
{
    public class PublishTests
    {
        /// <summary>
        /// Stands in for the WPF progress window.
        /// </summary>
        private class TestProgress : IPublicationProcessProgress
        {
            /// <summary>
            /// Every UpdateProgress value in call order. A call with no argument would record -1
            /// here.
            /// </summary>
            public readonly List<int> Percentages = new List<int>();
            /// <summary>
            /// Set by Done to the code shown at the end.
            /// </summary>
            public string Code;

            public void Show()
            {
            }

            public Task Done(string code)
            {
                Code = code;
                return Task.FromResult(0);
            }

            public void UpdateProgress(int percentage = -1)
            {
                Percentages.Add(percentage);
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Cast to the concrete class so that its nonpublic steps can be invoked.
        /// </summary>
        private static readonly PublicationProcess Process = (PublicationProcess)AddIn.Services.Get<IPublicationProcess>();

        private static object Step(string name, params object[] args)
        {
            // Finds an instance or static nonpublic method by name; an overloaded name would make
            // GetMethod throw. Invoke returns object, so callers cast the result to the step's
            // real return type.
            MethodInfo step = typeof(PublicationProcess).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            return step.Invoke(Process, args);
        }

        /// <summary>
        /// PublishCurrentPresentation's steps in its order (the method itself names WPF windows,
        /// which Mono cannot load).
        /// </summary>
        [Fact]
        public async Task Publishing_UploadsTheDecoratedVisibleSlides_AndPublishingAgainOnlyResets()
        {
            var progress = new TestProgress();
            // ToConstant makes every resolve return this one object, so the steps report their
            // progress into it.
            AddIn.Services.Rebind<IPublicationProcessProgress>().ToConstant(progress);
            Presentation deck = AddIn.Open("slide", "slide", "slide hidden", "slide", "slide");
            try
            {
                FileDialog dialog = deck.Application.FileDialog[MsoFileDialogType.msoFileDialogSaveAs];
                // The suggested name adds "-AlroLin" before the extension of Deck.pptx.
                dialog.InitialFileName = (string)Step("GetSuggestedName", deck);
                Assert.Equal("Deck-AlroLin.pptx", dialog.InitialFileName);
                Assert.NotEqual(0, dialog.Show());
                // The chosen file must differ from the open deck, so the published copy is saved
                // separately.
                Assert.NotEqual(deck.FullName, dialog.SelectedItems.Item(1));
                // The deck is not final, so any leftover id and code tags are removed before
                // looking for an existing publication.
                deck.DeleteIdAndCodeTag();

                Publication publication;
                // Resolves the same TestProgress. Its Dispose does nothing, so progress is still
                // readable after the block.
                using (var shown = AddIn.Services.Get<IPublicationProcessProgress>())
                {
                    shown.Show();
                    // Null: no publication exists yet for this deck.
                    Assert.Null(await (Task<Publication>)Step("PublicationAlreadyExists", deck));
                    publication = AddIn.Services.Get<IPublicationCreator>().CreatePublicationWithEmptySlides(deck);
                    await AddIn.Services.Get<IUploadThePublication>().UploadWithoutSlides(publication);
                    await AddIn.Services.Get<IPrepareThePublicationForStart>().PrepareForFirstTimeStart(publication);
                    PresentationDecorator.Decorate(publication, true);
                    // Exported after decoration, so the info slides are among the exported slides.
                    var slideFiles = await (Task<List<string>>)Step("ExportSlides", deck, shown);
                    await (Task)Step("UploadSlides", slideFiles, publication, shown);
                    await shown.Done(publication.Code);
                }
                // Saves to the chosen file, then marks the deck as published.
                dialog.Execute();
                deck.MarkAsPublished();

                Assert.Matches("^[0-9]{6}$", publication.Code);
                Assert.Equal(publication.Code, progress.Code);
                Assert.Equal(publication.Id, deck.Tags["AlroLin.Id"]);
                Assert.Equal(publication.Code, deck.Tags["AlroLin.Code"]);
                Assert.Contains(deck.Slides.OfType<Slide>(), s => s.Shapes.FindShapesByTag("AlroLin.Master.Slide.Code").Any());
                Assert.NotNull(PresentationDecorator.GetInfoSlide(deck, "AlroLin.Information.Slide1"));
                Assert.NotNull(PresentationDecorator.GetInfoSlide(deck, "AlroLin.Information.Slide2"));

                // four visible slides and two info slides
                string[] slideIds = publication.Presentation.Slides.Select(s => s.Id).ToArray();
                Assert.Equal(6, slideIds.Length);
                // Parse's $in operator matches any objectId in the list.
                string where = JsonConvert.SerializeObject(new { objectId = new Dictionary<string, object> { ["$in"] = slideIds } });
                var stored = (await ParseServer.Master(HttpMethod.Get, "classes/Slide?where=" + Uri.EscapeDataString(where)))["results"];
                // All six must have an original image and be marked complete.
                Assert.Equal(6, stored.Count(s => s["Image_Original"] != null && (bool)s["IsUploadComplete"]));
                Assert.True((bool)(await AddIn.StoredPublication(publication.Id))["IsUploadCompleted"]);
                // Progress starts at 0 and stays between 0 and 99, so it never reports 100 or the
                // default -1.
                Assert.Equal(0, progress.Percentages.First());
                Assert.All(progress.Percentages, p => Assert.InRange(p, 0, 99));
                // One SlideContentChange per slide. The calls can arrive in any order, so both
                // lists are sorted before comparing.
                Assert.True(await AddIn.Eventually(() => AddIn.HubCalls("SlideContentChange", publication.Id).Length == 6));
                Assert.Equal(slideIds.OrderBy(id => id), AddIn.HubCalls("SlideContentChange", publication.Id).Select(c => (string)c["SlideId"]).OrderBy(id => id));

                // A nonzero value, so the reset below has something to undo.
                publication.MaxSlideShown = 3;
                await AddIn.Services.Get<IUpdateThePublication>().Update(publication);
                Publication again = await (Task<Publication>)Step("PublicationAlreadyExists", deck);
                Assert.Equal(publication.Id, again.Id);
                // Reset with 0 puts MaxSlideShown on the stored record back to 0.
                await AddIn.Services.Get<IUpdateThePublication>().Reset(again.Id, 0);
                Assert.Equal(0, (int)(await AddIn.StoredPublication(publication.Id))["MaxSlideShown"]);
            }
            finally
            {
                deck.Close();
            }
        }
    }
}

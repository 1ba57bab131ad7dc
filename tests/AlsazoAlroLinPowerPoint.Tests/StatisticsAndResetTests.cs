/*
 * These integration tests run against the server through ParseServer master calls. The statistics
 * test builds one publication with two ratings and three views and another with neither. It then
 * loads both into the same view model and checks the audience size, the rating texts and the
 * not-rated message. The reset test rebinds IProgressService in Ninject to a recorder, then runs
 * the ribbon's own reset command, first on an untagged deck and then on one tagged with a
 * publication id. Only the tagged run should bring the stored MaxSlideShown from 2 down to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Alsazo.AlroLin.PowerPoint.ViewModels;
using Alsazo.AlroLin.Presenter.Model;
using Alsazo.AlroLin.Presenter.Services;
using Alsazo.AlroLin.Tests;
using Ninject;
using Xunit;
using Presentation = Microsoft.Office.Interop.PowerPoint.Presentation;

namespace Alsazo.AlroLin.PowerPoint.Tests
{
    public class StatisticsAndResetTests
    {
        /// <summary>
        /// This records every progress object handed out, so a test can read Current on the only
        /// run or on the latest one.
        /// </summary>
        private class StartedProgress : IProgressService
        {
            public readonly List<DummyProgress> Started = new List<DummyProgress>();

            public IProgress Start(string title)
            {
                var progress = new DummyProgress { Message = title };
                Started.Add(progress);
                return progress;
            }
        }

        [Fact]
        public async Task Statistics_ShowTheRatingsAndAudience_OrTheNotRatedYetText()
        {
            Publication rated = await AddIn.Published(1);
            Publication unrated = await AddIn.Published(1);
            // The GUID makes the user name unique across runs, while still letting every rating's
            // GivenBy start with "rater ".
            var rater = (string)(await ParseServer.Master(HttpMethod.Post, "users", new { username = "rater " + Guid.NewGuid(), password = "secret" }))["objectId"];
            var givenAt = new { __type = "Date", iso = "2026-01-02T03:04:05.000Z" };
            await ParseServer.Master(HttpMethod.Post, "classes/Rating", new { Publication = ParseServer.Pointer("Publication", rated.Id), Stars = 5, Comment = "Clear slides", GivenAt = givenAt, GivenBy = ParseServer.Pointer("_User", rater) });
            // This second rating has no Comment. When the test joins Stars and Comment, a missing
            // comment adds nothing, so this rating appears as "3 " with a trailing space.
            await ParseServer.Master(HttpMethod.Post, "classes/Rating", new { Publication = ParseServer.Pointer("Publication", rated.Id), Stars = 3, GivenAt = givenAt, GivenBy = ParseServer.Pointer("_User", rater) });
            // Three View rows for the rated publication are what SizeOfAudience must count.
            for (int i = 0; i < 3; i++)
            {
                await ParseServer.Master(HttpMethod.Post, "classes/View", new { Publication = ParseServer.Pointer("Publication", rated.Id) });
            }

            var statistics = AddIn.Services.Get<PresentationStatisticsViewModel>();
            await statistics.Init(rated.Id);

            Assert.Null(statistics.Message);
            Assert.Equal(3, statistics.SizeOfAudience);
            // The order of ratings from the server is not relied on, so both sides are sorted, and
            // "3 " sorts before "5 Clear slides".
            Assert.Equal(new[] { "3 ", "5 Clear slides" }, statistics.Ratings.Select(r => r.Stars + " " + r.Comment).OrderBy(r => r));
            Assert.All(statistics.Ratings, r => Assert.StartsWith("rater ", r.GivenBy));

            // Reusing the same view model checks that Init replaces the earlier ratings and
            // audience size, rather than adding to them.
            await statistics.Init(unrated.Id);

            Assert.Empty(statistics.Ratings);
            Assert.Equal(0, statistics.SizeOfAudience);
            Assert.Equal("This presentation has not been rated yet", statistics.Message);
        }

        [Fact]
        public async Task ResetPresentation_SetsTheServersMaxSlideShownToZero_OnlyForADeckWithAPublication()
        {
            var progress = new StartedProgress();
            AddIn.Services.Rebind<IProgressService>().ToConstant(progress);
            // The ribbon's private _viewModel is read so the test runs the same command instance
            // the ribbon uses.
            var viewModel = AddIn.Private<PresentationViewModel>(AddIn.Ribbon, "_viewModel");
            Publication publication = await AddIn.Published(3);
            // The stored MaxSlideShown is raised to 2 first, so a reset has a value to change.
            publication.MaxSlideShown = 2;
            await AddIn.Services.Get<IUpdateThePublication>().Update(publication);

            Presentation deck = AddIn.Open("slide");
            viewModel.ResetPresentation.Execute(null);
            // The deck has no publication tag, so the reset starts exactly one progress run, which
            // Single() enforces, and it stays at 0.
            Assert.Equal(0, progress.Started.Single().Current);
            deck.Close();

            deck = AddIn.Open("final true", "tag AlroLin.Id=" + publication.Id, "slide");
            try
            {
                Assert.Equal(2, (int)(await AddIn.StoredPublication(publication.Id))["MaxSlideShown"]);
                viewModel.ResetPresentation.Execute(null);
                // The reset runs asynchronously, so the test polls until the latest run reaches
                // 100 before reading the server again.
                Assert.True(await AddIn.Eventually(() => progress.Started.Last().Current == 100));
                Assert.Equal(0, (int)(await AddIn.StoredPublication(publication.Id))["MaxSlideShown"]);
            }
            finally
            {
                deck.Close();
            }
        }
    }
}

/*
 * Runs ParseServerConnector against a live Parse Server through the interfaces it implements:
 * uploading, updating, reading publications, statistics and the saved presenter version. Most
 * tests start from fresh rows made by UploadNew. They then check the outcome through the connector
 * itself or by reading and writing rows directly with ParseServer.Master. All these tests use
 * ParseClient's static configuration, and one of them repoints it for a while. Being in one xunit
 * collection keeps the tests from running at the same moment, so no other test sees that change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Alsazo.AlroLin.Presenter.Model;
using Alsazo.AlroLin.Presenter.Services;
using Newtonsoft.Json.Linq;
using Parse;
using Xunit;

namespace Alsazo.AlroLin.Tests
{
    [Collection(ParseServer.Collection)]
    public class ParseServerConnectorTests
    {
        /// <summary>
        /// xunit makes a new instance of the test class for each test, so every test has its own
        /// connector. The properties below each view this same connector through one of its
        /// interfaces.
        /// </summary>
        private readonly ParseServerConnector _connector = new ParseServerConnector();
        private IUploadThePublication Upload => _connector;
        private IUpdateThePublication Updates => _connector;
        private IGetThePublication Publications => _connector;

        private async Task<Publication> UploadNew(int slideCount)
        {
            // The third byte is the slide index, so no two slides carry the same bytes. The
            // publication's validity window runs from a minute ago to an hour ahead, so it spans
            // the moment of the test.
            var publication = new Publication
            {
                Presentation = new Presentation
                {
                    Title = "Deck",
                    Slides = Enumerable.Range(0, slideCount).Select(i => new Slide { Bytes = new byte[] { 137, 80, (byte)i } }).ToArray(),
                },
                PublishedAt = DateTime.Now.AddMinutes(-1),
                ValidUntil = DateTime.Now.AddHours(1),
            };
            // The same publication object comes back, and the first test checks that after this
            // call it holds a Code, an Id and slide Ids.
            await Upload.UploadWithoutSlides(publication);
            return publication;
        }

        [Fact]
        public async Task UploadWithoutSlides_GivesCodeAndIds_FoundByIdAndByCodeUntilExpired()
        {
            Publication publication = await UploadNew(3);

            Assert.Matches("^[0-9]{6}$", publication.Code);
            Assert.NotNull(publication.Id);
            // A slide count of 3 must give three distinct, non-null ids, one for each slide.
            Assert.Equal(3, publication.Presentation.Slides.Select(s => s.Id).Where(id => id != null).Distinct().Count());
            Publication byId = await Publications.GetById(publication.Id);
            Assert.Equal(publication.Code, byId.Code);
            Assert.Equal("Deck", byId.Presentation.Title);
            // Allows 1 ms of drift, because this value has been read back from the server rather
            // than taken from memory.
            Assert.Equal(publication.ValidUntil, byId.ValidUntil, TimeSpan.FromMilliseconds(1));
            Assert.Equal(publication.Id, (await Publications.GetByCode(publication.Code)).Id);

            // Moving ValidUntil a minute into the past and saving it makes the lookup by code give
            // null, while nothing else about the publication changes.
            publication.ValidUntil = DateTime.Now.AddMinutes(-1);
            await Updates.Update(publication);
            Assert.Null(await Publications.GetByCode(publication.Code));
        }

        [Fact]
        public async Task UploadAndUpdate_FailWhenTheServerCannotBeReached()
        {
            Publication publication = await UploadNew(1);
            // ParseClient's configuration is static, so every Parse call in this test now goes to
            // the port from SlideHubTests.ClosedPort until the finally block calls Connect again.
            ParseClient.Initialize(new ParseClient.Configuration { ApplicationId = ParseServer.AppId, Server = "http://127.0.0.1:" + SlideHubTests.ClosedPort() + "/parse/" });
            try
            {
                publication.Code = null;
                await Assert.ThrowsAnyAsync<Exception>(() => Upload.UploadWithoutSlides(publication));
                publication.MaxSlideShown = 4;
                await Assert.ThrowsAnyAsync<Exception>(() => Updates.Update(publication));
            }
            finally
            {
                ParseServer.Connect();
            }
        }

        [Fact]
        public async Task UploadSlide_StoresTheImageOnItsSlide_AndRefusesAnEmptySlide()
        {
            Publication publication = await UploadNew(2);
            Slide slide = publication.Presentation.Slides[0];

            Assert.True(await Upload.UploadSlide(publication, slide));
            JObject stored = await ParseServer.Master(HttpMethod.Get, "classes/Slide/" + slide.Id);
            Assert.True((bool)stored["IsUploadComplete"]);
            // For example, Id "abc" and Code "123456" must give a name ending in
            // "abc_123456_0.png", where 0 is the first slide's index. EndsWith allows whatever the
            // server puts in front of the name.
            Assert.EndsWith($"{publication.Id}_{publication.Code}_0.png", (string)stored["Image_Original"]["name"]);
            Assert.Equal(slide.Bytes, await ParseServer.Download((string)stored["Image_Original"]["url"]));

            Slide empty = publication.Presentation.Slides[1];
            empty.Bytes = new byte[0];
            // The second slide's bytes are replaced by an empty array before upload, and that
            // upload must throw.
            await Assert.ThrowsAnyAsync<Exception>(() => Upload.UploadSlide(publication, empty));
        }

        [Fact]
        public async Task Update_NeverLowersMaxSlideShown_ResetSetsIt()
        {
            Publication publication = await UploadNew(1);

            publication.MaxSlideShown = 5;
            publication.IsUploadCompleted = true;
            await Updates.Update(publication);
            // Reads the raw row with the master key to see that IsUploadCompleted was stored, not
            // just kept on the object.
            Assert.True((bool)(await ParseServer.Master(HttpMethod.Get, "classes/Publication/" + publication.Id))["IsUploadCompleted"]);
            publication.MaxSlideShown = 2;
            // Saving 2 after 5 must leave 5 stored, while Reset below writes 1 directly even
            // though that is lower.
            await Updates.Update(publication);
            Assert.Equal(5, (await Publications.GetById(publication.Id)).MaxSlideShown);

            await Updates.Reset(publication.Id, 1);
            Assert.Equal(1, (await Publications.GetById(publication.Id)).MaxSlideShown);
        }

        [Fact]
        public async Task RatingsAndAudience_CountOnlyWhatBelongsToThePublication()
        {
            Publication mine = await UploadNew(1);
            Publication other = await UploadNew(1);
            // The Guid makes the username unique, so repeated runs against the same server don't
            // collide with a user made earlier.
            string name = "rater " + Guid.NewGuid();
            var rater = (string)(await ParseServer.Master(HttpMethod.Post, "users", new { username = name, password = "secret" }))["objectId"];
            // givenAt is the same UTC instant as the "iso" string written into each rating below.
            var givenAt = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            // mine gets a 4-star rating and 2 views, other a 1-star rating and 1 view. So a single
            // rating and an audience of 2, not 3, show that the other publication's rows are left
            // out.
            foreach (var (publication, stars, views) in new[] { (mine, 4, 2), (other, 1, 1) })
            {
                await ParseServer.Master(HttpMethod.Post, "classes/Rating", new
                {
                    Publication = ParseServer.Pointer("Publication", publication.Id),
                    Stars = stars,
                    Comment = "stars: " + stars,
                    GivenAt = new { __type = "Date", iso = "2024-05-06T07:08:09.000Z" },
                    GivenBy = ParseServer.Pointer("_User", rater),
                });
                for (int i = 0; i < views; i++)
                {
                    await ParseServer.Master(HttpMethod.Post, "classes/View", new { Publication = ParseServer.Pointer("Publication", publication.Id) });
                }
            }
            var statistics = (IGetPublicationStatistics)_connector;

            Rating rating = Assert.Single(await statistics.Ratings(mine.Id));
            Assert.Equal((4, "stars: 4", givenAt, rater, name), (rating.Stars, rating.Comment, rating.GivenAt, rating.GivenBy.Id, rating.GivenBy.Name));
            Assert.Equal(2, await statistics.SizeOfAudience(mine.Id));
        }

        [Fact]
        public async Task SavedVersion_IsReadBack_EmptyWhenNoneIsStored()
        {
            // Deletes every PresenterState row first, so the first read must find no stored
            // version.
            foreach (JToken row in (await ParseServer.Master(HttpMethod.Get, "classes/PresenterState"))["results"])
            {
                await ParseServer.Master(HttpMethod.Delete, "classes/PresenterState/" + row["objectId"]);
            }
            var versions = (IHandleThePresenterVersion)_connector;

            // With nothing stored, the expected value is an empty Version, that is 0.0.
            Assert.Equal(new Version(), await versions.GetServerVersion());
            await versions.SaveVersion(new Version(1, 2, 3));
            Assert.Equal(new Version(1, 2, 3), await versions.GetServerVersion());
            await versions.SaveVersion(new Version(1, 3));
            // Version(1, 3) is not equal to Version(1, 3, 0), so this also checks that the number
            // of components survives the round trip.
            Assert.Equal(new Version(1, 3), await versions.GetServerVersion());
            // After two saves there is still one row, so SaveVersion replaced the stored version
            // rather than adding a second row.
            Assert.Single((await ParseServer.Master(HttpMethod.Get, "classes/PresenterState"))["results"]);
        }
    }
}

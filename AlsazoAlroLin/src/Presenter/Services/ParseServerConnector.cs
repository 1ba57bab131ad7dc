/*
 * Stores presentation publications on a Parse backend and reads them back, along with their
 * ratings, view counts and a presenter version. Uploading happens in two steps.
 * UploadWithoutSlides saves an empty Slide object for each slide, a Presentation object and the
 * publication, then writes the new object ids back onto the model. UploadSlide then needs those
 * ids to attach each slide's image, so it must run afterwards. Publication codes are random
 * six-digit strings that are redrawn until no currently valid publication uses them, and lookups
 * by code only match publications inside their PublishedAt–ValidUntil window.
 */
using Parse;
using Alsazo.AlroLin.Presenter.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
namespace Alsazo.AlroLin.Presenter.Services
{
    public class ParseServerConnector : IUploadThePublication, IUpdateThePublication, IGetThePublication, IGetPublicationStatistics, IHandleThePresenterVersion
    {
        /// <summary>
        /// One cryptographic generator shared by all instances; NextCodeNumber draws every code's
        /// bytes from it.
        /// </summary>
        private static readonly RandomNumberGenerator CodeGenerator = RandomNumberGenerator.Create();
        /// <summary>
        /// Records whether the upload reported full progress. UploadSlide checks this together with
        /// the file's IsDirty flag to decide whether the upload worked.
        /// </summary>
        private class ParseFileUploadProgressReporter : IProgress<ParseUploadProgressEventArgs>
        {
            public bool HasCompletedSuccessfully { get; private set; }
            public void Report(ParseUploadProgressEventArgs value)
            {
                if (value.Progress >= 1)
                {
                    this.HasCompletedSuccessfully = true;
                }
            }
        }
        /// <summary>
        /// Requires publication.Id and Code to be set, so it only works after UploadWithoutSlides.
        /// The file name comes from the slide's position in the Slides list. For example, Id "abc",
        /// code "123456" and the third slide give "abc_123456_2.png". It throws if the slide has no
        /// bytes, or if the upload did not reach full progress or left the file dirty.
        /// </summary>
        private async Task<ParseFile> UploadSlide(Publication publication, Slide slide)
        {
            if (slide.Bytes == null || slide.Bytes.Length == 0)
            {
                throw new Exception("Cannot upload an empty slide");
            }
            var slideIndex = publication.Presentation.Slides.ToList().IndexOf(slide);
            string extension = "png";
            var filename = $"{publication.Id}_{publication.Code}_{slideIndex}.{extension}";
            ParseFile parseSlide = new ParseFile(filename, slide.Bytes);
            var fileBytesProgress = new ParseFileUploadProgressReporter();
            await parseSlide.SaveAsync(fileBytesProgress);
            if (!fileBytesProgress.HasCompletedSuccessfully || parseSlide.IsDirty)
            {
                throw new Exception("Uploading the slide failed");
            }
            return parseSlide;
        }

        async Task IUploadThePublication.UploadWithoutSlides(Publication publication)
        {
            if (publication.Code == null)
            {
                // A code is only generated when none is set, so an existing code is kept on
                // re-upload.
                publication.Code = await GetNextFreeCode();
            }
            // One empty Slide object per model slide, in the same order. Saving the presentation
            // is what gives them ObjectIds, which the loop below reads.
            IList<ParseObject> slideObjects = (from s in publication.Presentation.Slides select new ParseObject("Slide")).ToList();
            var parsePresentation = new ParseObject(publication.Presentation.GetType().Name);
            parsePresentation["Title"] = publication.Presentation.Title;
            parsePresentation["Slides"] = slideObjects;
            await parsePresentation.SaveAsync();
            // Index i lines up model slides and Slide objects because both lists were built from
            // the same Slides sequence.
            for (int i = 0; i < slideObjects.Count; i++)
            {
                publication.Presentation.Slides[i].Id = slideObjects[i].ObjectId;
            }
            var parsePublication = new ParseObject(publication.GetType().Name);
            parsePublication["Code"] = publication.Code;
            parsePublication["MaxSlideShown"] = publication.MaxSlideShown;
            parsePublication["PublishedAt"] = publication.PublishedAt.ToUniversalTime();
            parsePublication["ValidUntil"] = publication.ValidUntil.ToUniversalTime();
            parsePublication["Presentation"] = parsePresentation;
            // Starts as incomplete; Update later copies the model's IsUploadCompleted flag here.
            parsePublication["IsUploadCompleted"] = false;
            await parsePublication.SaveAsync();
            // Id is only set after the publication saves; any exception above reaches the caller.
            publication.Id = parsePublication.ObjectId;
        }
        /// <summary>
        /// Loads the Slide placeholder by slide.Id, which UploadWithoutSlides assigned. It returns
        /// true only when both the image file and the Slide object are no longer dirty after
        /// saving. Failures inside the private UploadSlide surface as exceptions, not as false.
        /// </summary>
        async Task<bool> IUploadThePublication.UploadSlide(Publication publication, Slide slide)
        {
            var parseSlide = await ParseObject.GetQuery("Slide").GetAsync(slide.Id);
            ParseFile slideFile = await UploadSlide(publication, slide);
            parseSlide["Image_Original"] = slideFile;
            parseSlide["IsUploadComplete"] = !slideFile.IsDirty;
            await parseSlide.SaveAsync();
            return !slideFile.IsDirty && !parseSlide.IsDirty;
        }

        /// <summary>
        /// Each attempt costs a count query. IsCodeInUse only counts publications valid right now,
        /// so a code from an expired or not-yet-published publication can be handed out again.
        /// </summary>
        private async Task<string> GetNextFreeCode()
        {
            string code;
            do
            {
                code = NextCodeNumber(100000, 1000000).ToString();
            }
            while (await IsCodeInUse(code));
            return code;
        }
        /// <summary>
        /// Rejection sampling gives an unbiased value in [minValue, maxValue), with maxValue
        /// exclusive. With 100000 and 1000000 the range is 900000. The limit is 4294967295 minus
        /// 167295, which is 4294800000, so each remainder 0 to 899999 occurs exactly 4772 times
        /// below it. The result always falls between 100000 and 999999. If minValue equals
        /// maxValue, the range is zero and the modulo throws.
        /// </summary>
        private static int NextCodeNumber(int minValue, int maxValue)
        {
            uint range = (uint)(maxValue - minValue);
            uint limit = uint.MaxValue - uint.MaxValue % range;
            var bytes = new byte[4];
            uint value;
            do
            {
                CodeGenerator.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            }
            while (value >= limit);
            return (int)(minValue + value % range);
        }
        private async Task<bool> IsCodeInUse(string code)
        {
            ParseQuery<ParseObject> query = BuildPublicationByCodeQuery(code);
            int countOfPublicationsWithSpecificCode = await query.CountAsync();
            return countOfPublicationsWithSpecificCode > 0;
        }
        async Task IUpdateThePublication.Update(Publication publication)
        {
            var parsePublication =
                await ParseObject
                    .GetQuery(publication.GetType().Name)
                    .GetAsync(publication.Id);
            // MaxSlideShown can only grow here. If the stored value is 5 and the model says 3, the
            // 5 is kept.
            parsePublication["MaxSlideShown"] = publication.MaxSlideShown > parsePublication.Get<int>("MaxSlideShown")
                ? publication.MaxSlideShown : parsePublication["MaxSlideShown"];
            // Dates are written in UTC; ToPublication converts them back to local time.
            parsePublication["PublishedAt"] = publication.PublishedAt.ToUniversalTime();
            parsePublication["ValidUntil"] = publication.ValidUntil.ToUniversalTime();
            parsePublication["IsUploadCompleted"] = publication.IsUploadCompleted;
            await parsePublication.SaveAsync();
        }
        /// <summary>
        /// Unlike Update, this sets MaxSlideShown directly, so it can move it backwards (to 0 by
        /// default).
        /// </summary>
        async Task IUpdateThePublication.Reset(string publicationId, int index = 0)
        {
            var parsePublication = await ParseObject.GetQuery(typeof(Publication).Name).GetAsync(publicationId);
            if (parsePublication != null)
            {
                parsePublication["MaxSlideShown"] = index;
                await parsePublication.SaveAsync();
            }
        }
        async Task<Publication> IGetThePublication.GetById(string publicationId)
        {
            ParseObject parsePublication = await ParseObject.GetQuery(typeof(Publication).Name).GetAsync(publicationId);
            if (parsePublication != null)
            {
                return await ToPublication(parsePublication);
            }
            return null;
        }
        async Task<Publication> IGetThePublication.GetByCode(string publicationCode)
        {
            var query = BuildPublicationByCodeQuery(publicationCode);
            var result = await query.FindAsync();
            // SingleOrDefault throws if more than one currently valid publication shares the code,
            // and gives null when none does.
            var parsePublication = result.SingleOrDefault();
            if (parsePublication != null)
            {
                return await ToPublication(parsePublication);
            }
            return null;
        }
        /// <summary>
        /// The current UTC time is taken when the query is built. A publication matches only when
        /// PublishedAt ≤ now ≤ ValidUntil.
        /// </summary>
        private static ParseQuery<ParseObject> BuildPublicationByCodeQuery(string publicationCode)
        {
            return ParseObject.GetQuery(typeof(Publication).Name)
                .WhereEqualTo("Code", publicationCode)
                .WhereLessThanOrEqualTo("PublishedAt", DateTime.Now.ToUniversalTime())
                .WhereGreaterThanOrEqualTo("ValidUntil", DateTime.Now.ToUniversalTime());
        }
        /// <summary>
        /// The returned Presentation carries only its Title, without slides. The stored UTC dates
        /// are converted to local time, mirroring ToUniversalTime on write.
        /// </summary>
        private static async Task<Publication> ToPublication(ParseObject parsePublication)
        {
            ParseObject parsePresentation =
                               parsePublication.Get<ParseObject>("Presentation");
            await parsePresentation.FetchIfNeededAsync();
            if (parsePresentation != null)
            {
                var publication = new Publication
                {
                    Id = parsePublication.ObjectId,
                    Code = parsePublication.Get<string>("Code"),
                    MaxSlideShown = parsePublication.Get<int>("MaxSlideShown"),
                    IsUploadCompleted = parsePublication.Get<bool>("IsUploadCompleted"),
                    Presentation = new Presentation
                    {
                        Title = parsePresentation.Get<string>("Title"),
                    },
                    PublishedAt = parsePublication.Get<DateTime>("PublishedAt").ToLocalTime(),
                    ValidUntil = parsePublication.Get<DateTime>("ValidUntil").ToLocalTime(),
                };
                return publication;
            }
            return null;
        }
        /// <summary>
        /// Reads at most 1000 ratings through Limit. Each rating's GivenBy user is fetched
        /// separately, one request per rating. A missing Comment becomes null, and the method
        /// returns null when the publication is not found.
        /// </summary>
        async Task<Rating[]> IGetPublicationStatistics.Ratings(string publicationId)
        {
            ParseObject parsePublication = await ParseObject.GetQuery(typeof(Publication).Name).GetAsync(publicationId);
            if (parsePublication != null)
            {
                var query = ParseObject.GetQuery(typeof(Rating).Name)
                           .WhereEqualTo("Publication", ParseObject.CreateWithoutData(typeof(Publication).Name, parsePublication.ObjectId));
                IEnumerable<ParseObject> parseRatings = await query.Limit(1000).FindAsync();
                List<Rating> result = new List<Rating>();
                foreach (ParseObject parseRating in parseRatings)
                {
                    Rating rating = new Rating
                    {
                        Comment = parseRating.TryGetValue<string>("Comment", out string comment) ? comment : null,
                        GivenAt = parseRating.Get<DateTime>("GivenAt"),
                        Stars = parseRating.Get<int>("Stars"),
                    };
                    ParseUser parseUser = parseRating.Get<ParseUser>("GivenBy");
                    await parseUser.FetchAsync();
                    rating.GivenBy = new User
                    {
                        Id = parseUser.ObjectId,
                        Name = parseUser.Username,
                    };
                    result.Add(rating);
                }
                return result.ToArray();
            }
            return null;
        }

        async Task<int> IGetPublicationStatistics.SizeOfAudience(string publicationId)
        {
            ParseObject parsePublication = await ParseObject.GetQuery(typeof(Publication).Name).GetAsync(publicationId);
            if (parsePublication != null)
            {
                // Counts View objects whose Publication pointer refers to this publication's id.
                var query = ParseObject.GetQuery("View")
                           .WhereEqualTo("Publication", ParseObject.CreateWithoutData(typeof(Publication).Name, parsePublication.ObjectId));
                return await query.CountAsync();
            }
            // An unknown publication counts as an audience of 0 rather than an error.
            return 0;
        }
        /// <summary>
        /// Falls back to new Version() (0.0) when there is no stored Version text or it fails to
        /// parse.
        /// </summary>
        public async Task<Version> GetServerVersion()
        {
            ParseObject versionConf = await GetPresenterState();

            Version version = new Version();
            if (versionConf != null && versionConf.TryGetValue<string>("Version", out string versionText))
            {
                if (!Version.TryParse(versionText, out version))
                    version = new Version();
            }

            return version;
        }

        public async Task SaveVersion(Version version)
        {
            ParseObject versionConf = await GetPresenterState();

            // If no PresenterState existed, this save creates it, so later reads find a version.
            versionConf["Version"] = version.ToString() ;

            await versionConf.SaveAsync();
        }

        /// <summary>
        /// Uses the first PresenterState the query returns. When none exists, it returns a new
        /// unsaved object rather than null.
        /// </summary>
        private static async Task<ParseObject> GetPresenterState()
        {
            var query = ParseObject.GetQuery(typeof(PresenterState).Name);
            IEnumerable<ParseObject> presenterStates = await query.FindAsync();

            ParseObject result = presenterStates.FirstOrDefault();

            if (result == null)
            {
                result = ParseObject.Create(typeof(PresenterState).Name);
            }

            return result;
        }
    }
}

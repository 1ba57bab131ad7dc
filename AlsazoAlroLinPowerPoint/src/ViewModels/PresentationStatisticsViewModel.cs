/*
 * Loads the ratings and audience size of one publication through IGetPublicationStatistics and
 * gives them, with localized labels, to a bound view. Init fills the observable Ratings
 * collection, so the view updates as each item is added. Message shows a loading text during the
 * requests, then either null or an empty-state text.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Alsazo.AlroLin.Presenter.Services;
using Vernacular;

namespace Alsazo.AlroLin.PowerPoint.ViewModels
{
    /// <summary>
    /// The audience's ratings of one publication and the size of its audience.
    /// </summary>
    public class PresentationStatisticsViewModel : BaseViewModel
    {
        private readonly IGetPublicationStatistics _statistics;
        private string _message;
        private int _sizeOfAudience;

        public PresentationStatisticsViewModel(IGetPublicationStatistics statistics)
        {
            _statistics = statistics;
            Ratings = new ObservableCollection<RatingViewModel>();
        }

        public string Title
        {
            get { return Catalog.GetString("User ratings"); }
        }

        public string ViewsLabel
        {
            get { return Catalog.GetString("VIEWS"); }
        }

        public ObservableCollection<RatingViewModel> Ratings { get; private set; }

        public int SizeOfAudience
        {
            get { return _sizeOfAudience; }
            private set { _sizeOfAudience = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// What the view shows in place of the ratings while there are none; null once loaded.
        /// </summary>
        public string Message
        {
            get { return _message; }
            private set { _message = value; OnPropertyChanged(); }
        }

        public async Task Init(string publicationId)
        {
            Message = Catalog.GetString("Loading ratings...");
            // Clearing before the first await keeps a previous publication's ratings off screen
            // while the new ones load.
            Ratings.Clear();

            // A null answer counts as no ratings; the two requests run one after the other, not in
            // parallel.
            var ratings = await _statistics.Ratings(publicationId) ?? new Presenter.Model.Rating[0];
            SizeOfAudience = await _statistics.SizeOfAudience(publicationId);

            foreach (var rating in ratings)
            {
                // A rating with no giver, or with a giver whose name is null or empty, is shown as
                // Anonymous.
                Ratings.Add(new RatingViewModel
                {
                    Stars = rating.Stars,
                    Comment = rating.Comment,
                    GivenAt = rating.GivenAt,
                    GivenBy = string.IsNullOrEmpty(rating.GivenBy?.Name) ? Catalog.GetString("Anonymous") : rating.GivenBy.Name,
                });
            }

            // Example: with zero ratings Message keeps an empty-state text; with one or more it
            // becomes null, so the view shows the list.
            Message = Ratings.Any() ? null : Catalog.GetString("This presentation has not been rated yet");
        }

        /// <summary>
        /// Plain data without change notification; each row is built once per Init and not changed
        /// afterwards.
        /// </summary>
        public class RatingViewModel
        {
            public int Stars { get; set; }
            public string Comment { get; set; }
            public DateTime GivenAt { get; set; }
            public string GivenBy { get; set; }
        }
    }
}

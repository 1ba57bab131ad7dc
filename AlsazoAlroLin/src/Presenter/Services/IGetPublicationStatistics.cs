/*
 * Declares asynchronous lookups of a publication's ratings and audience size, both keyed by
 * publication id.
 */
using System.Threading.Tasks;
using Alsazo.AlroLin.Presenter.Model;

namespace Alsazo.AlroLin.Presenter.Services
{
    public interface IGetPublicationStatistics
    {
        Task<Rating[]> Ratings(string publicationId);
        Task<int> SizeOfAudience(string publicationId);
    }
}

/*
 * Declares asynchronous updating of a publication and resetting one by id, with index defaulting
 * to 0.
 */
using System.Threading.Tasks;
using Alsazo.AlroLin.Presenter.Model;

namespace Alsazo.AlroLin.Presenter.Services
{
    public interface IUpdateThePublication
    {
        Task Update(Publication publication);
        Task Reset(string publicationId, int index = 0);
    }
}

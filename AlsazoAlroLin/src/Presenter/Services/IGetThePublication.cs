/*
 * Declares asynchronous retrieval of a publication, either by its id or by its code.
 */
using System.Threading.Tasks;
using Alsazo.AlroLin.Presenter.Model;

namespace Alsazo.AlroLin.Presenter.Services
{
    public interface IGetThePublication
    {
        Task<Publication> GetById(string id);
        Task<Publication> GetByCode(string code);
    }
}

/*
 * Declares asynchronous reading of the server's version and saving of a given version.
 */
using System.Threading.Tasks;

namespace Alsazo.AlroLin.Presenter.Services
{
    public interface IHandleThePresenterVersion
    {
        Task<System.Version> GetServerVersion();
        Task SaveVersion(System.Version version);
    }
}

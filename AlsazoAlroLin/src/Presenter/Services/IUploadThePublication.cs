/*
 * Declares uploading a publication without its slides and uploading one slide of it, the latter
 * returning a bool.
 */
using System.Threading.Tasks;
using Alsazo.AlroLin.Presenter.Model;

namespace Alsazo.AlroLin.Presenter.Services
{
    public interface IUploadThePublication
    {
        Task UploadWithoutSlides(Publication publication);
        Task<bool> UploadSlide(Publication publication, Slide slide);
    }
}

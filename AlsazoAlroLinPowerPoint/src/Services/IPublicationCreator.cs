using System.Threading.Tasks;
using Alsazo.AlroLin.Presenter.Model;
using Presentation = Microsoft.Office.Interop.PowerPoint.Presentation;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;

namespace Alsazo.AlroLin.PowerPoint.Services
{
    /// <summary>
    /// Turns a deck into a publication and its slides into uploadable content.
    /// </summary>
    public interface IPublicationCreator
    {
        Publication CreatePublicationWithEmptySlides(Presentation presentation);

        /// <summary>
        /// Exports the slide as an image file and gives the file's path.
        /// </summary>
        Task<string> ExportSlideContent(Slide slide, int index);

        Task AddSlideContent(string slideFile, Alsazo.AlroLin.Presenter.Model.Slide slide);
    }
}

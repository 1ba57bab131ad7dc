/*
 * Declares asynchronous sending of slide changes and slide content changes, one overload each.
 */
using System.Threading.Tasks;
using Alsazo.AlroLin.Server.Model;

namespace Alsazo.AlroLin.Presenter.Services
{
    public interface ISendTheCurrentSlide
    {
        Task Send(SlideChange slideChange);
        Task Send(SlideContentChange slideContentChange);
    }
}

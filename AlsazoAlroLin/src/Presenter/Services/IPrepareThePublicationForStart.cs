/*
 * Declares preparing a publication before start, with an asynchronous first-time variant and a
 * synchronous regular one.
 */
using System.Threading.Tasks;
using Alsazo.AlroLin.Presenter.Model;

namespace Alsazo.AlroLin.Presenter.Services
{
    public interface IPrepareThePublicationForStart
    {
        Task PrepareForFirstTimeStart(Publication publication);
        void PrepareForStart(Publication publication);
    }
}

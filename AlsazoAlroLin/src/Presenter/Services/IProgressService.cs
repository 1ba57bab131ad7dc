/*
 * Declares a factory that starts a titled progress report.
 */
namespace Alsazo.AlroLin.Presenter.Services
{
    public interface IProgressService
    {
        IProgress Start(string title);
    }
}

using Alsazo.AlroLin.Presenter.Services;

namespace Alsazo.AlroLin.PowerPoint.Services
{
    /// <summary>
    /// Gives a progress that keeps its values and shows nothing.
    /// </summary>
    public class DummyProgressService : IProgressService
    {
        public IProgress Start(string title)
        {
            return new DummyProgress { Message = title };
        }
    }
}

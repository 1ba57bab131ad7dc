/*
 * Holds a single version string for the presenter, with no behaviour.
 */
namespace Alsazo.AlroLin.Presenter.Model
{
    public class PresenterState
    {
        public string Version { get; set; }
    }
}

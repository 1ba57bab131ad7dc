/*
 * Holds a presentation's title and its array of slides.
 */
namespace Alsazo.AlroLin.Presenter.Model
{
    public class Presentation
    {
        public string Title { get; set; }
        public Slide[] Slides { get; set; }
    }
}

/*
 * Carries a presentation code plus the slide numbers moved from and to.
 */
namespace Alsazo.AlroLin.Server.Model
{
    public class SlideChange
    {
        public string PresentationCode { get; set; }
        public int FromSlide { get; set; }
        public int ToSlide { get; set; }
    }
}

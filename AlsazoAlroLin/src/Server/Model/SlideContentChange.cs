/*
 * Identifies one slide, by its id, within the presentation given by code.
 */
namespace Alsazo.AlroLin.Server.Model
{
    public class SlideContentChange
    {
        public string PresentationCode { get; set; }

        public string SlideId { get; set; }
    }
}

/*
 * Holds one slide's identifier together with its raw byte content.
 */
namespace Alsazo.AlroLin.Presenter.Model
{
    public class Slide
    {
        public string Id { get; set; }
        public byte[] Bytes { get; set; }
    }
}

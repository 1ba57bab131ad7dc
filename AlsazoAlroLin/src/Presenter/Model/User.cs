/*
 * Minimal user record carrying only an identifier and a name.
 */
namespace Alsazo.AlroLin.Presenter.Model
{
    public class User
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}

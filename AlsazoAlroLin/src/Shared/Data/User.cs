/*
 * Plain user record holding an identifier and a display name.
 */
namespace Alsazo.AlroLin.Shared.Data
{
    public class User
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}

/*
 * Loads the add-in's PNG images from resources embedded in its assembly, building each resource
 * name from the property's name. Every property read makes a new Bitmap and keeps no reference to
 * it, so nothing is cached between reads.
 */
using System.Drawing;
using System.Reflection;

namespace Alsazo.AlroLin.PowerPoint.Properties
{
    /// <summary>
    /// The add-in's images, embedded in its assembly.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap start_presentation
        {
            get { return Load("start_presentation"); }
        }

        internal static Bitmap show_statistics
        {
            get { return Load("show_statistics"); }
        }

        internal static Bitmap AlroLin_Logo_RZ_black
        {
            get { return Load("AlroLin_Logo_RZ_black"); }
        }

        internal static Bitmap playstore_badge
        {
            get { return Load("playstore_badge"); }
        }

        internal static Bitmap appstore_badge
        {
            get { return Load("appstore_badge"); }
        }

        private static Bitmap Load(string name)
        {
            // A name with no matching embedded resource gives a null stream here, and the Bitmap
            // constructor then throws.
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Alsazo.AlroLin.PowerPoint.Resources." + name + ".png");
            return new Bitmap(stream);
        }
    }
}

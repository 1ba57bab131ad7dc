using System.Resources;

namespace Alsazo.AlroLin.PowerPoint.Installer.Runner.Localization
{
    /// <summary>
    /// The launcher's texts, looked up by their English message.
    /// </summary>
    internal static class Strings
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                return _resourceManager ?? (_resourceManager = new ResourceManager("Alsazo.AlroLin.PowerPoint.Installer.Runner.Localization.Strings", typeof(Strings).Assembly));
            }
        }
    }
}

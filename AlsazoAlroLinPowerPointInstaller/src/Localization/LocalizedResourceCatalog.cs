using Vernacular;

namespace Alsazo.AlroLin.PowerPoint.Installer.Runner.Localization
{
    /// <summary>
    /// Vernacular resource catalog that looks strings up by their English text through the
    /// generated Strings resource class.
    /// </summary>
    public sealed class LocalizedResourceCatalog : ResourceCatalog
    {
        private readonly System.Resources.ResourceManager _resourceManager;
        
        /// <summary>Used by the Vernacular Catalog, as it looks for a localization example as opposed to Localize('key')</summary>
        public LocalizedResourceCatalog()
        {
            _resourceManager = Strings.ResourceManager;
            // Keys are the English sentences themselves, so a call site's text must match a
            // resource name exactly.
            ResourceIdType = ResourceIdType.English; //uses English as a key in resource file rather than a GUID
            GetResourceById = GetCurrentLocaleResourceById; //use the generated resource class
        }

        /// <summary>Returns a string using the current culture</summary>
        private string GetCurrentLocaleResourceById(string arg)
        {
            // Resolves with the current UI culture; yields null when the key is absent.
            return _resourceManager.GetString(arg);
        }
    }
}

/*
 * Supplies Vernacular with localized strings looked up by string key for the current UI culture,
 * searching the PowerPoint string table first and the Presenter string table second.
 */
using System.Resources;
using Vernacular;
using Strings = Alsazo.AlroLin.PowerPoint.Localization.Strings;
using StringsPresenter = Alsazo.AlroLin.Presenter.Localization.Strings;

namespace Alsazo.AlroLin.PowerPoint.Utils
{
    public sealed class LocalizedResourceCatalog : ResourceCatalog
    {
        #region Field

        private readonly ResourceManager _resourceManager;
        private readonly ResourceManager _resourceManagerPresenter;

        #endregion

        #region Constructor

        public LocalizedResourceCatalog()
        {
            _resourceManager = new ResourceManager("Alsazo.AlroLin.PowerPoint.Localization.Strings", typeof(Strings).Assembly);
            _resourceManagerPresenter = new ResourceManager("Alsazo.AlroLin.Presenter.Localization.Strings", typeof(StringsPresenter).Assembly);
            // Keys are treated as strings, which matches the string argument that
            // GetCurrentLocaleResourceById receives.
            ResourceIdType = ResourceIdType.String;
            GetResourceById = GetCurrentLocaleResourceById;
        }

        #endregion

        #region Method

        private string GetCurrentLocaleResourceById(string arg)
        {
            // GetString returns null when the first table lacks the key, so ?? falls back to the
            // Presenter table; a key found in neither table yields null.
            return _resourceManager.GetString(arg) ?? _resourceManagerPresenter.GetString(arg);
        }

        #endregion

    }
}

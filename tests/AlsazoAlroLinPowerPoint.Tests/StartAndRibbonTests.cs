/*
 * These tests check the ribbon that the add-in gives to PowerPoint and the add-in's two text
 * catalogs. The ribbon test parses the custom UI XML and checks that every callback it names
 * exists on AlroLinRibbon. It then calls the callbacks for their texts and images, and checks that
 * the publish button is enabled only while an unpublished deck is open. The catalog tests compare
 * the add-in catalog, which returns an unknown key unchanged, with the launcher catalog, which
 * returns null for one. The launcher test swaps the global Catalog.Implementation and restores it
 * in finally, so later tests see the add-in catalog again.
 */
using System.Linq;
using System.Xml.Linq;
using Alsazo.AlroLin.PowerPoint.Services;
using Alsazo.AlroLin.PowerPoint.Views;
using Vernacular;
using Xunit;
using LauncherCatalog = Alsazo.AlroLin.PowerPoint.Installer.Runner.Localization.LocalizedResourceCatalog;

namespace Alsazo.AlroLin.PowerPoint.Tests
{
    public class StartAndRibbonTests
    {
        [Fact]
        public void Ribbon_NamesItsOwnCallbacks_WhichGiveTexts_Images_AndPublishEnabledUntilPublished()
        {
            XDocument ui = XDocument.Parse(AddIn.Ribbon.GetCustomUI("Microsoft.PowerPoint.Presentation"));
            // In ribbon XML, attributes whose local name starts with "on" or "get" hold callback
            // names, so this collects the values of all such attributes anywhere in the tree.
            string[] callbacks = ui.Descendants().Attributes()
                .Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get"))
                .Select(a => a.Value).ToArray();

            Assert.Equal("Alrolin", (string)ui.Descendants().Single(e => e.Name.LocalName == "tab").Attribute("id"));
            Assert.Equal(10, callbacks.Length);
            // Type.GetMethod(string) searches only public methods, so each named callback must be
            // a public method of AlroLinRibbon.
            Assert.All(callbacks, name => Assert.NotNull(typeof(AlroLinRibbon).GetMethod(name)));
            Assert.Equal("Publish Presentation", AddIn.Ribbon.labelBtnPublishPresentation(null));
            Assert.Equal("Publish and Start the Presentation", AddIn.Ribbon.btnPublishPresentationTooltip(null));
            Assert.StartsWith("Your presentation is first saved", AddIn.Ribbon.btnPublishPresentationSupertip(null));
            Assert.Equal("Show Statistics", AddIn.Ribbon.labelBtnShowStatistics(null));
            Assert.Equal(32, AddIn.Ribbon.btnPublishPresentation_GetImage(null).Width);
            Assert.Equal(32, AddIn.Ribbon.btnShowStatistics_GetImage(null).Width);
            // No deck is open yet, so the publish button starts out disabled.
            Assert.False(AddIn.Ribbon.btnPublishPresentationGetEnabled(null));

            var deck = AddIn.Open("slide", "slide");
            try
            {
                // With an unpublished deck open, the button is enabled; MarkAsPublished on the
                // same deck must turn it off again.
                Assert.True(AddIn.Ribbon.btnPublishPresentationGetEnabled(null));
                deck.MarkAsPublished();
                Assert.False(AddIn.Ribbon.btnPublishPresentationGetEnabled(null));
            }
            finally
            {
                // Closing in finally keeps this deck from changing the enabled state that later
                // tests see.
                deck.Close();
            }
        }

        [Fact]
        public void Catalog_GivesTheDesignersTextForAMessage_AndTheMessageWithoutOne()
        {
            Assert.NotNull(AddIn.Services);
            Assert.IsType<Utils.LocalizedResourceCatalog>(Catalog.Implementation);
            // The key "Show statistics" resolves to a text whose capitalisation differs, while a
            // key the catalog lacks comes back unchanged rather than as null.
            Assert.Equal("Show Statistics", Catalog.GetString("Show statistics"));
            Assert.Equal("Not a message of the add-in", Catalog.GetString("Not a message of the add-in"));
        }

        [Fact]
        public void LauncherCatalog_GivesTheTextOfTheLaunchersMessages()
        {
            // Catalog.Implementation is global, so the add-in catalog is saved here and put back
            // in finally.
            var addInCatalog = Catalog.Implementation;
            var catalog = new LauncherCatalog();
            try
            {
                Catalog.Implementation = catalog;
                Assert.Equal("Restart PowerPoint", catalog.GetResourceById("Restart PowerPoint"));
                Assert.Contains("restart PowerPoint now?", catalog.GetResourceById("PowerPoint is already running on your computer.\nAlroLin will only be available after PowerPoint is restarted.\nDo you want to restart PowerPoint now?"));
                // Unlike Catalog.GetString, the launcher catalog's own lookup returns null for an
                // id it does not know.
                Assert.Null(catalog.GetResourceById("Not a message of the launcher"));
                // While the launcher catalog is installed, Catalog.GetString resolves through it.
                Assert.Equal("Restart PowerPoint", Catalog.GetString("Restart PowerPoint"));
            }
            finally
            {
                Catalog.Implementation = addInCatalog;
            }
        }
    }
}

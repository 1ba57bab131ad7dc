/*
 * Holds the one add-in instance that every PowerPoint test shares. Static initialization creates
 * the Application and ThisAddIn, starts the add-in through AddInLoader and loads its ribbon, once,
 * on first use of AddIn. The helpers write and open deck files, create valid publications through
 * the add-in's own upload service, read stored records and hub calls back, poll for background
 * work and read private fields. The assembly attribute turns off parallel test runs, since all
 * tests drive this one Application.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Alsazo.AlroLin.PowerPoint;
using Alsazo.AlroLin.PowerPoint.Views;
using Alsazo.AlroLin.Presenter.Model;
using Alsazo.AlroLin.Presenter.Services;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Newtonsoft.Json.Linq;
using Ninject;
using Xunit;
using Presentation = Microsoft.Office.Interop.PowerPoint.Presentation;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alsazo.AlroLin.PowerPoint.Tests
{
    /// <summary>
    /// The add-in started once, as PowerPoint starts it, in the host stand-in; the tests open
    /// decks in it and read what reached Parse Server and the hub.
    /// </summary>
    public static class AddIn
    {
        /// <summary>
        /// Static field initializers run in textual order before the static constructor body, so
        /// Application and ThisAddIn exist when the add-in is started.
        /// </summary>
        public static readonly Application Application = new Application();
        public static readonly ThisAddIn ThisAddIn = new ThisAddIn();
        public static readonly AlroLinRibbon Ribbon;
        private static readonly string HubUrl = Environment.GetEnvironmentVariable("ALROLIN_HUB_URL") ?? "http://127.0.0.1:8087/";

        static AddIn()
        {
            Ribbon = (AlroLinRibbon)AddInLoader.Start(ThisAddIn, Application);
            // Ribbon_Load gets an IRibbonUI that does nothing, so ribbon refreshes during tests
            // have no effect.
            Ribbon.Ribbon_Load(new RibbonUI());
        }

        public static IKernel Services
        {
            // The add-in's Ninject kernel. Tests resolve and rebind services through it.
            get { return ThisAddIn.Services; }
        }

        /// <summary>
        /// Writes a deck file (stubs/Office/DeckFile.cs) named Deck.pptx and opens it.
        /// </summary>
        public static Presentation Open(params string[] lines)
        {
            // A new folder for each call lets every deck use the file name Deck.pptx without
            // clashing.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "Deck.pptx");
            File.WriteAllLines(file, lines);
            return Application.Presentations.Open(file);
        }

        /// <summary>
        /// A publication stored on Parse Server, valid now.
        /// </summary>
        public static async Task<Publication> Published(int slideCount)
        {
            // Published a minute ago and valid for a day, so the publication counts as current
            // whenever a test reads it. It holds slideCount empty Slide objects.
            var publication = new Publication
            {
                Presentation = new Presenter.Model.Presentation { Title = "Deck", Slides = Enumerable.Range(0, slideCount).Select(i => new Presenter.Model.Slide()).ToArray() },
                PublishedAt = DateTime.Now.AddMinutes(-1),
                ValidUntil = DateTime.Now.AddDays(1),
            };
            // Stored through the add-in's own upload service, without slide images.
            await Services.Get<IUploadThePublication>().UploadWithoutSlides(publication);
            return publication;
        }

        public static async Task<JObject> StoredPublication(string id)
        {
            return await Alsazo.AlroLin.Tests.ParseServer.Master(System.Net.Http.HttpMethod.Get, "classes/Publication/" + id);
        }

        /// <summary>
        /// The calls the hub stand-in received for a presentation code, in order.
        /// </summary>
        public static JToken[] HubCalls(string method, string presentationCode)
        {
            using (var client = new WebClient())
            {
                // Returns the first argument of each matching call, in the order the hub's list
                // gives them.
                return JArray.Parse(client.DownloadString(new Uri(new Uri(HubUrl), "/calls")))
                    .Where(c => (string)c["Method"] == method && (string)c["Args"][0]["PresentationCode"] == presentationCode)
                    .Select(c => c["Args"][0]).ToArray();
            }
        }

        /// <summary>
        /// Waits up to ten seconds for what the add-in does in the background.
        /// </summary>
        public static async Task<bool> Eventually(Func<bool> condition)
        {
            // Checks up to 100 times, 100 ms apart (about ten seconds), then returns one final
            // check. A condition that turns true during the last wait therefore still passes.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            return condition();
        }

        public static async Task<bool> Eventually(Func<Task<bool>> condition)
        {
            // Same polling as above, for a condition that has to be awaited.
            for (int i = 0; i < 100 && !await condition(); i++)
            {
                await Task.Delay(100);
            }
            return await condition();
        }

        public static T Private<T>(object target, string field)
        {
            // Finds only fields declared on the target's runtime type. An unknown name makes
            // GetField return null, and the call then throws.
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// Accepts the ribbon's invalidate and activate calls and ignores them.
        /// </summary>
        private class RibbonUI : IRibbonUI
        {
            public void InvalidateControl(string ControlID)
            {
            }

            public void ActivateTab(string ControlID)
            {
            }
        }
    }
}

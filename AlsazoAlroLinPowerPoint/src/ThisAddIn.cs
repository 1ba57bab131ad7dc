using System;
using System.Threading.Tasks;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using Ninject;
using Parse;
using Vernacular;
using Alsazo.AlroLin.PowerPoint.Services;
using Alsazo.AlroLin.PowerPoint.Utils;
using Alsazo.AlroLin.PowerPoint.Views;
using Alsazo.AlroLin.Presenter.Services;
using Alsazo.AlroLin.Shared.Services;

namespace Alsazo.AlroLin.PowerPoint
{
    /// <summary>
    /// The add-in as PowerPoint loads it: it sets up the services on startup and saves the error
    /// log on shutdown.
    /// </summary>
    public partial class ThisAddIn : AddInBase
    {
        internal Application Application;

        public static IKernel Services { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            Application = GetHostItem<Application>(typeof(Application), "Application");
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new AlroLinRibbon(new PowerPointConnector(Application));
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            Catalog.Implementation = new LocalizedResourceCatalog();
            ParseClient.Initialize(new ParseClient.Configuration
            {
                ApplicationId = AddInSettings.ParseApplicationId,
                Server = AddInSettings.ParseServer,
            });

            var network = new NetworkReachability(new Uri(AddInSettings.ParseServer).Host);
            Services = CreateServices(network);

            Track.Tracking = new TrackingService(network, new ParseUserService(network));
            Track.Analytics = new GoogleAnalyticsTracking(network);
            TrackOpened();

            // The error log is read back now and reported while the add-in runs.
            Services.Get<ILogger>();
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            Task.Run(() => Services.Get<ILogger>().SaveLog()).Wait();
        }

        private IKernel CreateServices(INetworkReachability network)
        {
            var kernel = new StandardKernel();
            kernel.Bind<IPowerPoint>().ToConstant(new PowerPointConnector(Application));
            kernel.Bind<INetworkReachability>().ToConstant(network);
            kernel.Bind<IPublicationProcess>().To<PublicationProcess>();
            // The window is named only inside the method that makes it: WPF's assemblies load when
            // a window is first shown, not when the add-in starts.
            kernel.Bind<IPublicationProcessProgress>().ToMethod(k => new PublicationProcessProgressWindow());
            kernel.Bind<IPublicationCreator>().To<PublicationCreator>();
            kernel.Bind<IPresentationRatings>().To<PresentationRatings>();
            kernel.Bind<IPrepareThePublicationForStart>().To<PowerpointPresentationAdapter>().InSingletonScope();
            kernel.Bind<IUploadThePublication>().To<ParseServerConnector>();
            kernel.Bind<IUpdateThePublication>().To<ParseServerConnector>();
            kernel.Bind<IGetThePublication>().To<ParseServerConnector>();
            kernel.Bind<IGetPublicationStatistics>().To<ParseServerConnector>();
            kernel.Bind<IHandleThePresenterVersion>().To<ParseServerConnector>();
            kernel.Bind<ISignalRServerConnectorConfiguration>().ToConstant(new SignalRServerConnectorConfiguration(AddInSettings.HubUrl));
            kernel.Bind<ISendTheCurrentSlide>().To<SignalRServerConnector>().InSingletonScope();
            kernel.Bind<IProgressService>().To<DummyProgressService>();
            kernel.Bind<ILogger>().To<Logger>().InSingletonScope();
            return kernel;
        }

        /// <summary>
        /// The anonymous user is made while the app-opened event is tracked; the add-in's own
        /// event needs that user.
        /// </summary>
        private static async void TrackOpened()
        {
            try
            {
                await Track.Tracking.TrackAppOpened();
                await Track.AddinOpened();
            }
            catch (Exception)
            {
                // Tracking never stops the add-in.
            }
        }
    }
}

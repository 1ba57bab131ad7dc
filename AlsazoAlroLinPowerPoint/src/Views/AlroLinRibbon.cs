/*
 * Connects the PowerPoint ribbon's custom tab to a PresentationViewModel: the constructor
 * subscribes to application events, and the ribbon callbacks answer Office's queries by reading
 * the view model's commands and labels. The ribbon markup is an embedded XML resource returned
 * from GetCustomUI, and Ribbon_Load supplies the IRibbonUI that is needed later to refresh the
 * publish button. Each opened presentation subscribes to the publish command's CanExecuteChanged
 * and each close removes one subscription, so the button re-queries its state while a presentation
 * is open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Alsazo.AlroLin.PowerPoint.Properties;
using Alsazo.AlroLin.PowerPoint.Services;
using Alsazo.AlroLin.PowerPoint.ViewModels;
using Alsazo.AlroLin.Presenter.Services;
using Bitmap = System.Drawing.Bitmap;

namespace Alsazo.AlroLin.PowerPoint.Views
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class AlroLinRibbon : IRibbonExtensibility
    {
        private readonly IPowerPoint _powerPoint;
        private readonly PresentationViewModel _viewModel;

        public AlroLinRibbon(IPowerPoint powerPoint)
        {
            _powerPoint = powerPoint;

            _viewModel = new PresentationViewModel(powerPoint);

            var application = powerPoint.Application;
            application.WindowActivate += application_WindowActivate;
            application.AfterPresentationOpen += application_AfterPresentationOpen;
            // The close event depends on the version, but both handlers only call Cleanup, and
            // Cancel is never set, so closing is never blocked.
            if (powerPoint.Is2007)
                application.PresentationClose += application_Presentation2007Close;
            else
                application.PresentationBeforeClose += application_BeforePresentationClose;
        }

        private IRibbonUI _ribbon;

        void application_WindowActivate(Presentation Pres, DocumentWindow Wn)
        {
            _viewModel.OnWindowActivate(Pres);
        }

        private void application_Presentation2007Close(Presentation pres)
        {
            Cleanup();
        }

        private void application_BeforePresentationClose(Microsoft.Office.Interop.PowerPoint.Presentation Pres, ref bool Cancel)
        {
            Cleanup();
        }

        private void Cleanup()
        {
            _viewModel.OnPresentationClosed();
            // Pairs with the += in application_AfterPresentationOpen, so repeated open and close
            // cycles do not stack handlers.
            _viewModel.PublishPresentation.CanExecuteChanged -= PublishPresentation_CanExecuteChanged;
        }

        private void application_AfterPresentationOpen(Microsoft.Office.Interop.PowerPoint.Presentation p)
        {
            // The tag is removed before the view model is told the presentation opened.
            PresentationDecorator.DeleteIdAndCodeTag(p);
            _viewModel.PublishPresentation.CanExecuteChanged += PublishPresentation_CanExecuteChanged;
            _viewModel.OnPresentationOpened();
        }

        void PublishPresentation_CanExecuteChanged(object sender, EventArgs e)
        {
            // InvalidateControl makes Office call the button's get callbacks again, which is how
            // its enabled state, label and tips follow the command; _ribbon is set in Ribbon_Load.
            _ribbon.InvalidateControl("btnPublishPresentation");
        }

        #region IRibbonExtensibility Members

        public string GetCustomUI(string ribbonID)
        {
            // Ignores ribbonID and always returns the same markup; the name must match an embedded
            // resource, which GetResourceText compares case-insensitively.
            return GetResourceText("Alsazo.AlroLin.PowerPoint.Views.AlroLinRibbon.xml");
        }

        #endregion

        #region Ribbon Callbacks
        public void Ribbon_Load(Microsoft.Office.Core.IRibbonUI ribbonUI)
        {            
            _ribbon = ribbonUI;            
            // Switches to the tab with id Alrolin as soon as the ribbon loads.
            _ribbon.ActivateTab("Alrolin");
        }

        public void btnPublishPresentation_Clicked(IRibbonControl button)
        {
            // Execute runs only if the command still allows it at the moment of the click.
            if (_viewModel.PublishPresentation.CanExecute(null))
                _viewModel.PublishPresentation.Execute(null);      
        }

        public Bitmap btnPublishPresentation_GetImage(IRibbonControl control)
        {
            return Resources.start_presentation;
        }

        public string labelBtnPublishPresentation(IRibbonControl control)
        {
            return _viewModel.PublishPresentationLabel;
        }

        public string btnPublishPresentationTooltip(IRibbonControl control)
        {
            return _viewModel.PublishPresentationTooltip;
        }

        public string btnPublishPresentationSupertip(IRibbonControl control)
        {
            return _viewModel.PublishPresentationSupertip;
        }

        /// <summary>
        /// Office calls this when the control is first shown and after each InvalidateControl.
        /// </summary>
        public bool btnPublishPresentationGetEnabled(IRibbonControl control)
        {
            return _viewModel.PublishPresentation.CanExecute(null);
        }




        public void btnShowStatistics_Clicked(IRibbonControl button)
        {
            if (_viewModel.ShowStatistics.CanExecute(null))
            {
                _viewModel.ShowStatistics.Execute(null);
            }
        }

        public Bitmap btnShowStatistics_GetImage(IRibbonControl control)
        {
            return Resources.show_statistics;
        }

        public string labelBtnShowStatistics(IRibbonControl control)
        {
            return _viewModel.ShowStatisticsLabel;
        }


        #endregion

        #region Helpers

        /// <summary>
        /// Scans every manifest resource name and reads the first case-insensitive match as text;
        /// returns null if no name matches or the stream is null.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            foreach (string name in resourceNames)
            {
                if (string.Compare(resourceName, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (Stream stream = asm.GetManifestResourceStream(name))
                    {
                        if (stream != null) using (StreamReader resourceReader = new StreamReader(stream))
                            {
                                return resourceReader.ReadToEnd();
                            }
                    }
                }
            }
            return null;
        }
        #endregion

    }
}

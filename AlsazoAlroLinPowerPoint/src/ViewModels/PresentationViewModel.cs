/*
 * Backs the presentation controls with commands to show statistics, publish the active
 * presentation and reset its publication, and reacts when a presentation opens or a window
 * activates. Publication id and code are read from the active presentation through
 * PresentationDecorator, and each service is resolved from ThisAddIn.Services at the moment it is
 * needed. On open, the linked publication is looked up by id first and by code second; if one is
 * found, it is prepared for start. Publishing first checks internet reachability and compares
 * versions, then runs the publication process on the captured dispatcher and refreshes whether
 * publishing is still allowed.
 */
using Alsazo.AlroLin.Presenter.Model;
using Alsazo.AlroLin.Presenter.Services;
using Alsazo.AlroLin.PowerPoint.Services;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Alsazo.AlroLin.PowerPoint.Utils;
using Alsazo.AlroLin.Shared.Services;
using Ninject;
using Vernacular;
using System;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Alsazo.AlroLin.PowerPoint.ViewModels
{
  public class PresentationViewModel : BaseViewModel
  {
    private readonly IPowerPoint _powerPointConnector;
    /// <summary>
    /// Holds the dispatcher of the thread that constructed this instance, so later Invoke calls run
    /// the publish process and the version message on that thread.
    /// </summary>
    private readonly Dispatcher _uiDispatcher;

    public PresentationViewModel(IPowerPoint powerPointConnector)
    {
      _powerPointConnector = powerPointConnector;

      ShowStatistics = new DelegateCommand(() =>
      {
        ThisAddIn.Services.Get<IPresentationRatings>().Show(GetCurrentPublicationId());
      });

      // The enabled state depends on the active presentation, so RaiseCanExecuteChanged is called
      // on open, on window activation and after publishing to re-query it.
      PublishPresentation = new DelegateCommand(OnPublishPresentation, CanExecutePublishPresentation);
      ResetPresentation = new DelegateCommand(OnResetPresentation);

      _uiDispatcher = Dispatcher.CurrentDispatcher;
    }

    public ICommand ShowStatistics { get; private set; }
    public string ShowStatisticsLabel
    {
      get { return Catalog.GetString("Show statistics"); }
    }

    public DelegateCommand PublishPresentation { get; private set; }
    public string PublishPresentationLabel
    {
      get { return Catalog.GetString("Publish Presentation"); }
    }

    public string PublishPresentationTooltip
    {
      get { return Catalog.GetString("Publish and Start the Presentation"); }
    }

    public string PublishPresentationSupertip
    {
      get
      {
        return
          Catalog.GetString("Your presentation is first saved in a location that you choose, in read-only mode.\n \nNext, a 6-digit Code is generated which you can share with your audience. Afterwards, the presentation is published online and immediately started.\n \nThe audience can only see the slides that you will present.");
      }
    }

    public ICommand ResetPresentation { get; private set; }
    public string ResetPresentationLabel
    {
      get { return Catalog.GetString("Reset Presentation"); }
    }

    /// <summary>
    /// Because this is async void, the catch is the only place where failures surface; they are
    /// reported through Track instead of propagating.
    /// </summary>
    public async void OnPresentationOpened()
    {
      try
      {
        this.PublishPresentation.RaiseCanExecuteChanged();

        if (PresentationDecorator.IsAlrolinTutorial(_powerPointConnector.ActivePresentation))
        {
          // Tutorial presentations get a two-second pause before their slide show starts
          // automatically.
          await Task.Delay(2000);
          _powerPointConnector.ActivePresentation.SlideShowSettings.Run();
        }

        // The code lookup runs only when the id lookup yields null; for example, an empty id skips
        // the service call entirely, and if both id and code are empty, publication is null.
        var publication = await GetPublicationById() ?? await GetPublicationByCode();

        // This tracking call runs for every opened presentation that reaches this point; the call
        // with an id follows only when a publication was found.
        Track.ExistingPresentationOpened();

        if (publication != null)
        {
          PublicationHelper.SetPresentationFinalIfPublished(_powerPointConnector);

          Track.ExistingPresentationOpened(publication.Id);

          ThisAddIn.Services.Get<IPrepareThePublicationForStart>().PrepareForStart(publication);
        }
      }
      catch (Exception ex)
      {
        Track.Report(ex, "Opening presentation failed");
      }
    }

    public void OnPresentationClosed()
    {
    }

    async Task<Publication> GetPublicationById()
    {
      var id = GetCurrentPublicationId();
      return string.IsNullOrEmpty(id) ? null : await ThisAddIn.Services.Get<IGetThePublication>().GetById(id);
    }

    async Task<Publication> GetPublicationByCode()
    {
      var code = GetCurrentPublicationCode();
      return string.IsNullOrEmpty(code) ? null : await ThisAddIn.Services.Get<IGetThePublication>().GetByCode(code);
    }

    /// <summary>
    /// Dispatcher.Invoke&lt;Task&gt; runs PublishAndRefresh synchronously up to its first await and
    /// returns its Task without awaiting it.
    /// </summary>
    async void OnPublishPresentation()
    {
      if (await ReadyToBePublished())
      {
        _uiDispatcher.Invoke<Task>(PublishAndRefresh);
      }
    }

    private bool CanExecutePublishPresentation()
    {
      // False when there is no active presentation or when it is already marked as published.
      return _powerPointConnector.ActivePresentation != null &&
             !PresentationDecorator.IsPublished(_powerPointConnector.ActivePresentation);
    }

    async private Task<bool> ReadyToBePublished()
    {
      if (ThisAddIn.Services.Get<INetworkReachability>().IsInternetReachable == false)
      {
        MessageBox.Show(Catalog.GetString("Your computer is not connected to the internet. Please connect, and then retry."), Catalog.GetString("Share with Audience failed"));
        return false;
      }

      await CheckAndUpdateServerVersion();

      return true;
    }

    /// <summary>
    /// Version.CompareTo drives three cases. A newer add-in, for example 2.1 against 2.0, saves its
    /// version to the server. An older add-in shows the download message. Equal versions do
    /// nothing. A null server version compares as smaller, so it is overwritten.
    /// </summary>
    async Task CheckAndUpdateServerVersion()
    {
      var addInVersion = Assembly.GetExecutingAssembly().GetName().Version;

      var serverVersion = await ThisAddIn.Services.Get<IHandleThePresenterVersion>().GetServerVersion();

      if (addInVersion.CompareTo(serverVersion) > 0)
      {
        try
        {
          // Any failure while saving is swallowed, so publishing continues regardless.
          await ThisAddIn.Services.Get<IHandleThePresenterVersion>().SaveVersion(addInVersion);
        }
        catch (Exception)
        {
          // user should never know
        }
      }
      else if (addInVersion.CompareTo(serverVersion) < 0)
      {
        _uiDispatcher.Invoke(
          () => Alsazo.AlroLin.PowerPoint.Views.HyperlinkMessageBox.Show(Catalog.GetString("New Alrolin Presenter Version Available"),
            Catalog.GetString("The presenter version is out of date. Please download and install the new AlroLin PowerPoint Plugin at"),
            Catalog.GetString("http://presenter-addin.example")));
      }
    }

    async private void OnResetPresentation()
    {
      // The using block disposes the progress even on the early return when no id exists.
      using (var progress = ThisAddIn.Services.Get<IProgressService>().Start(Catalog.GetString("Resetting presentation...")))
      {
        progress.Update(Catalog.GetString("Resetting presentation"), 0, 100);

        var id = GetCurrentPublicationId();

        if (string.IsNullOrEmpty(id)) return;

        await ThisAddIn.Services.Get<IUpdateThePublication>().Reset(id, 0);

        progress.Update(Catalog.GetString("Done"), 100, 100);
      }
    }

    private string GetCurrentPublicationCode()
    {
      // Returning null here makes callers' IsNullOrEmpty checks skip their service calls when no
      // presentation is active.
      if (_powerPointConnector.ActivePresentation == null) return null;

      return PresentationDecorator.GetCode(_powerPointConnector.ActivePresentation);
    }

    private string GetCurrentPublicationId()
    {
      if (_powerPointConnector.ActivePresentation == null) return null;

      return PresentationDecorator.GetId(_powerPointConnector.ActivePresentation);
    }

    public void OnWindowActivate(Microsoft.Office.Interop.PowerPoint.Presentation pres)
    {
      PublishPresentation.RaiseCanExecuteChanged();
    
    }

    async private Task PublishAndRefresh()
    {
      await ThisAddIn.Services.Get<IPublicationProcess>().PublishCurrentPresentation();

      // The command is refreshed only when the presentation is now marked as published, which
      // disables further publishing of it.
      if (PresentationDecorator.IsPublished(_powerPointConnector.ActivePresentation))
      {
        this.PublishPresentation.RaiseCanExecuteChanged();
      }
    }
  }
}

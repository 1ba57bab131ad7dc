/*
 * Declares asynchronous analytics events for the add-in being installed, updated from one version
 * to another, opened, opened for the first time and publishing a presentation.
 */
using System;
using System.Threading.Tasks;

namespace Alsazo.AlroLin.Presenter.Services
{
    public interface IAddinAnalytics
    {
        Task TrackAddinInstalled();
        Task TrackAddinUpdated(Version from, Version to);
        Task TrackAddinOpened();
        Task TrackAddinFirstTimeOpened();
        Task TrackAddinPresentationPublished(string presentationCode);
    }
}

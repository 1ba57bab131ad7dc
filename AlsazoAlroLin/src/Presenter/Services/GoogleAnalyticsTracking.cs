/*
 * Sends add-in lifecycle events for first open, install, open, publish and update through one
 * shared SimpleTracker, and only when the network check reports the internet reachable. Three of
 * the five events also need a logged-in ParseUser and tag the event with that user's name in
 * custom variable slot 1. Each method returns the tracker call run on the thread pool, or a
 * completed Task when a precondition fails, so callers can await either way. Publishing also
 * records the first published code on the Parse user, which is how first and later publications
 * are told apart.
 */
using GoogleAnalyticsTracker.Simple;
using Alsazo.AlroLin.Shared.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Parse;

namespace Alsazo.AlroLin.Presenter.Services
{
    public class GoogleAnalyticsTracking : IAddinAnalytics
    {
        private const string AddinEventCategory = "AddIn";
        /// <summary>
        /// Field stored on the Parse user; once it is present, that user counts as having published
        /// before.
        /// </summary>
        private const string FirstPresentationPublishedKey = "firstPresentationPublished";

        private readonly INetworkReachability _network;
        private readonly SimpleTracker _gaTracker;

        public GoogleAnalyticsTracking(INetworkReachability networkReachability)
        {
            _network = networkReachability;
            // Created once here and reused by every Track method below.
            _gaTracker = new SimpleTracker(AddinTrackerEnvironment.TrackingId, "www.deck-sharing.example", new AddinTrackerEnvironment());
        }
        /// <summary>
        /// Sets event Action = Addin.FirstTimeOpened and EventCategory = AddIn
        /// </summary>
        /// <returns></returns>
        public Task TrackAddinFirstTimeOpened()
        {
            // Nothing is sent while offline or with no logged-in Parse user, because the user's
            // name fills the custom variable.
            if (_network.IsInternetReachable && ParseUser.CurrentUser!=null )
            {   _gaTracker.SetCustomVariable(1,"PresentorID", ParseUser.CurrentUser.Username,3);
                return Task.Run(async () =>
                     await _gaTracker.TrackEventAsync(AddinEventCategory, "Addin.FirstTimeOpened"));
            }
            // Gives an already completed Task, so awaiting callers continue at once; the false
            // value cannot be seen through the plain Task return type.
            return Task.FromResult(false);
        }

        /// <summary>
        /// Sets event Action = Addin.Installed and EventCategory = AddIn
        /// </summary>
        /// <returns></returns>
        public Task TrackAddinInstalled()
        {
            // Unlike the open events, this one needs no logged-in user and sets no custom
            // variable.
            if (_network.IsInternetReachable )
            {
                return Task.Run(async () =>
                    await _gaTracker.TrackEventAsync(AddinEventCategory, "Addin.Installed"));
            }
            return Task.FromResult(false);
        }

        /// <summary>
        /// Sets event Action = Addin.Opened and EventCategory = AddIn
        /// </summary>
        /// <returns></returns>
        public Task TrackAddinOpened()
        {
            if (_network.IsInternetReachable && ParseUser.CurrentUser != null)
            {
                _gaTracker.SetCustomVariable(1, "PresentorID", ParseUser.CurrentUser.Username,3);
                return Task.Run(async () =>
                    await _gaTracker.TrackEventAsync(AddinEventCategory, "Addin.Opened"));
            }
            return Task.FromResult(false);
        }

        /// <summary>
        /// Sets event Action = Addin.PresentationPublished or Addin.FirstPresentationPublished and EventCategory = AddIn
        /// </summary>
        /// <returns></returns>
        public Task TrackAddinPresentationPublished(string presentationCode)
        {
            // The user is read once for the null check and the key lookup, but the custom variable
            // line below reads CurrentUser again.
            var user = ParseUser.CurrentUser;
            if (_network.IsInternetReachable && user != null)
            {
                _gaTracker.SetCustomVariable(1, "PresentorID", ParseUser.CurrentUser.Username,3);
                // When the key is absent, it is added with this code and saved, and the
                // FirstPresentationPublished event is sent. Every later call finds the key and
                // sends PresentationPublished instead.
                if (!user.ContainsKey(FirstPresentationPublishedKey))
                {

                    user.Add(FirstPresentationPublishedKey, presentationCode);
                    // The save is not awaited, so the event goes out without waiting for it, and a
                    // failed save does not reach the caller.
                    user.SaveAsync();
                    // Both publish events pass the presentation code and the value 1 along with
                    // the action.
                    return Task.Run(async () =>
                        await _gaTracker.TrackEventAsync(AddinEventCategory, "Addin.FirstPresentationPublished", presentationCode, 1, false));

                }
                return Task.Run(async () =>
                    await _gaTracker.TrackEventAsync(AddinEventCategory, "Addin.PresentationPublished", presentationCode, 1, false));
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Sets event Action = Addin.Updated and EventCategory = AddIn
        /// </summary>
        /// <returns></returns>
        public Task TrackAddinUpdated(Version from, Version to)
        {
            // Only connectivity is checked here. Old and new versions go into slots 1 and 2, where
            // slot 1 is the slot the other methods fill with PresentorID. A null from or to throws
            // at ToString, but only while online.
            if (_network.IsInternetReachable)
            {
                 _gaTracker.SetCustomVariable(1, "from", from.ToString(),3);
                _gaTracker.SetCustomVariable(2, "to", to.ToString(),3);
                return Task.Run(async () =>
                    await _gaTracker.TrackEventAsync(AddinEventCategory, "Addin.Updated"));
            }
            return Task.FromResult(false);
        }
    }
}

/*
 * Abstract ad service contract: Initialize with a game ID, query readiness and show ads per
 * placement ID, and receive lifecycle notifications through events. Subclasses report ready,
 * started, finished, clicked and state-change events by calling the protected Raise methods, which
 * invoke the events directly.
 */
namespace UnityAds
{
    public abstract class IUnityAds
    {
        public abstract bool IsSupported { get; }

        /// <summary>
        /// Every event starts with an empty handler, so the Raise methods need no null check.
        /// </summary>
        public event AdReadyCallback AdReady = placementId => { };

        public delegate void AdReadyCallback(string placementId);

        public event AdStartedCallback AdStarted = placementId => { };

        public delegate void AdStartedCallback(string placementId);

        public delegate void AdFinishedCallback(string placementId, bool shown);

        public enum AdFinishState
        {
            Error,
            Skipped,
            Completed
        }

        /// <summary>
        /// The bool tells whether the ad counted as shown; the Android implementation passes true
        /// only for a completed ad.
        /// </summary>
        public event AdFinishedCallback AdFinished = (placementId, shown) => { };

        public event AdClickedCallback AdClicked = placementId => { };

        public delegate void AdClickedCallback(string placementId);

        public event AdChangedStateCallback AdChangedState = (placementId, isReady) => { };

        public delegate void AdChangedStateCallback(string placementId, bool isReady);

        public abstract void Initialize(string gameId, bool testMode);

        public abstract bool IsReady(string placementId);

        public abstract void ShowAd(string placementId);

        public abstract string GetPendingRewardPlacementId();

        protected void RaiseAdReady(string placementId)
        {
            this.AdReady(placementId);
        }

        protected void RaiseAdStarted(string placementId)
        {
            this.AdStarted(placementId);
        }

        protected void RaiseAdFinished(string placementId, bool shown)
        {
            this.AdFinished(placementId, shown);
        }

        protected void RaiseAdClicked(string placementId)
        {
            this.AdClicked(placementId);
        }

        protected void RaiseAdChangedState(string placementId, bool isReady)
        {
            this.AdChangedState(placementId, isReady);
        }
        
    }
}

/*
 * Stand-ins for Unity Ads' Java class and the game's Java ads listener plug-in: every ad is ready
 * once initialised and plays to its end at once. No ad is fetched or shown.
 */
using UnityEngine;

namespace Java
{
    public class UnityAds
    {
        public static bool isSupported() { return true; }
    }

    public class UnityAdsListener
    {
        private AndroidJavaRunnable callback;
        private bool initialised;
        private string pendingRewardPlacementId;
        private CallbackData callbackData;

        public void init(string gameId, bool testMode, AndroidJavaRunnable callback)
        {
            this.callback = callback;
            this.initialised = true;
        }

        public bool isReady(string placement) { return this.initialised; }

        public void show(string placement)
        {
            this.Raise("AdsStart", placement, null);
            this.pendingRewardPlacementId = placement;
            this.Raise("AdsFinish", placement, "COMPLETED");
            this.Raise("AdsChangedState", placement, "READY");
            this.Raise("AdsReady", placement, null);
        }

        /// <summary>The placement of the last ad that played to its end, once; null after.</summary>
        public string getPendingRewardPlacementId()
        {
            var placement = this.pendingRewardPlacementId;
            this.pendingRewardPlacementId = null;
            return placement;
        }

        public CallbackData getCallbackData() { return this.callbackData; }

        private void Raise(string evt, string placement, string finishState)
        {
            this.callbackData = new CallbackData { @event = evt, placement = placement, finishState = finishState };
            this.callback();
        }

        public class CallbackData
        {
            public string @event;
            public string placement;
            public string finishState;
        }
    }
}

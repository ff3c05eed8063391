/*
 * Bridges Unity Ads on Android through a Java listener object. Initialize creates the listener and
 * hands it a runnable. When the Java side has an event it runs that runnable, and NativeCallback
 * reads the event name, placement and state from getCallbackData, then re-raises the matching
 * event on the main thread. The other calls forward straight to the listener, so Initialize must
 * run before IsReady, ShowAd or GetPendingRewardPlacementId.
 */
using System;
using UnityEngine;

namespace UnityAds
{
    public class UnityAdsAndroid : IUnityAds
    {
        /// <summary>
        /// Static and created when the type initializes, so all instances share it.
        /// </summary>
        private static AndroidJavaClass unityAdsCls = new AndroidJavaClass("com.unity3d.ads.UnityAds");

        public override bool IsSupported
        {
            get
            {
                return unityAdsCls.CallStatic<bool>("isSupported");
            }
        }

        private AndroidJavaObject androidListener;

        private Action<Action> beginInvokeOnMainThread;

        public UnityAdsAndroid(Action<Action> beginInvokeOnMainThread)
        {
            if (beginInvokeOnMainThread == null)
            {
                return;
            }
            this.beginInvokeOnMainThread = beginInvokeOnMainThread;
        }

        public override void Initialize(string gameId, bool testMode)
        {
            this.androidListener = new AndroidJavaObject("com.torralio.DeadAheadTactics.unityads.UnityAdsListener");
            // The runnable carries no data, so NativeCallback fetches the event details itself
            // each time it runs.
            this.androidListener.Call("init", gameId, testMode, new AndroidJavaRunnable(NativeCallback));
        }

        public override bool IsReady(string placementId)
        {
            return this.androidListener.Call<bool>("isReady", placementId);
        }

        public override void ShowAd(string placementId)
        {
            this.androidListener.Call("show", placementId);
        }

        public override string GetPendingRewardPlacementId()
        {
            return this.androidListener.Call<string>("getPendingRewardPlacementId");
        }

        private void NativeCallback()
        {
            using (var data = this.androidListener.Call<AndroidJavaObject>("getCallbackData"))
            {
                var evt = data.Get<string>("event");
                var placement = data.Get<string>("placement");

                Debug.LogFormat("Callback event:{0} - {1}", evt, placement);

                switch (evt)
                {
                    case "AdsReady":
                        // The placement string is read before the hop, so the lambda never touches
                        // the Java data object, which is disposed when the using block ends.
                        this.beginInvokeOnMainThread(() => RaiseAdReady(placement));
                        break;
                    case "AdsStart":
                        this.beginInvokeOnMainThread(() => RaiseAdStarted(placement));
                        break;
                    case "AdsFinish":
                        var finishState = data.Get<string>("finishState");
                        // Only a COMPLETED finish state counts as shown; any other state gives
                        // false.
                        this.beginInvokeOnMainThread(() => RaiseAdFinished(placement, finishState == "COMPLETED"));
                        break;
                    // Errors are logged above but raise no event.
                    case "AdsError":
                        break;
                    case "AdsChangedState":
                        // Readiness is taken from the finishState field and compared to "Ready"
                        // without regard to case.
                        var isReady = data.Get<string>("finishState").Equals("Ready", StringComparison.OrdinalIgnoreCase);
                        this.beginInvokeOnMainThread(() => RaiseAdChangedState(placement, isReady));
                        break;
                    case "AdsClick":
                        this.beginInvokeOnMainThread(() => RaiseAdClicked(placement));
                        break;
                }
            }
        }

    }
}

/*
 * Tests the Android ads wrapper and the advertising-id helper. UnityAdsAndroid is given a queue's
 * Enqueue as its main-thread dispatcher, so events raised by ShowAd reach the handlers only when
 * the test drains that queue. The id test relies on static state in AndroidAdvertisingId: Init
 * sets it, and every later RequestId reads it.
 */
using System;
using System.Collections.Generic;
using Plugins;
using UnityAds;
using UnityEngine;
using Xunit;

public class AdsTests
{
    [Fact]
    public void AdShowsWithItsEventsOnTheMainThreadAndLeavesOneReward()
    {
        var mainThread = new Queue<Action>();
        IUnityAds ads = new UnityAdsAndroid(mainThread.Enqueue);
        var events = new List<string>();
        ads.AdStarted += placement => events.Add("started " + placement);
        ads.AdFinished += (placement, shown) => events.Add($"finished {placement} {shown}");
        ads.AdChangedState += (placement, ready) => events.Add($"changed {placement} {ready}");
        ads.AdReady += placement => events.Add("ready " + placement);

        Assert.True(ads.IsSupported);
        ads.Initialize("1234567", true);
        Assert.True(ads.IsReady("rewardedVideo"));
        ads.ShowAd("rewardedVideo");
        // The list is still empty, which shows that no event fired before the queue was drained.
        Assert.Empty(events);
        while (mainThread.Count > 0)
        {
            mainThread.Dequeue()();
        }

        Assert.Equal(new[] { "started rewardedVideo", "finished rewardedVideo True", "changed rewardedVideo True", "ready rewardedVideo" }, events);
        // The pending reward is handed out once: the first read returns the placement and clears
        // it, so the second read gives null.
        Assert.Equal("rewardedVideo", ads.GetPendingRewardPlacementId());
        Assert.Null(ads.GetPendingRewardPlacementId());
    }

    [Fact]
    public void AdvertisingIdNeedsInitThenGivesEveryCallerOneUuid()
    {
        Assert.Equal("call Init", Assert.Throws<Exception>(() => AndroidAdvertisingId.RequestId(id => { })).Message);

        AndroidAdvertisingId.Init();
        var ids = new List<string>();
        AndroidAdvertisingId.RequestId(ids.Add);
        AndroidAdvertisingId.RequestId(ids.Add);
        // Two requests after one Init give the same value, and that value must parse as a Guid.
        Assert.Equal(ids[0], ids[1]);
        Assert.True(Guid.TryParse(ids[0], out _));

        // With Application.isEditor set, RequestId reports null instead of an id. The flag is
        // static, so it is put back straight away.
        Application.isEditor = true;
        AndroidAdvertisingId.RequestId(ids.Add);
        Application.isEditor = false;
        Assert.Null(ids[2]);
    }
}

/*
 * The example: it does the host's part (a main-thread queue, UTC now, a purchase validator of its
 * own) and uses each part of the library once against the stand-ins, printing what comes back.
 * With the argument "crash" it crashes natively and does nothing else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Billing;
using Leaderboards;
using Plugins;
using Plugins.Utils;
using UnityAds;

// Only an exact first argument of "crash" takes this path; any other argument, or none, runs the
// walkthrough below.
if (args.Length > 0 && args[0] == "crash")
{
    new NativeCrashAndroid().Crash();
}

// Actions handed to beginInvokeOnMainThread are only queued here. None of them runs until
// DrainMainThread is called, so work that goes through the queue prints at the drain calls, in the
// order it was queued.
var mainThread = new Queue<Action>();
Action<Action> beginInvokeOnMainThread = mainThread.Enqueue;
void DrainMainThread()
{
    // Count is read again on each pass, so an action that queues another while it runs gets that
    // one run in the same drain.
    while (mainThread.Count > 0)
    {
        mainThread.Dequeue()();
    }
}

// The handlers are attached before any request is made, so events raised during or after the
// requests reach them.
var store = new AndroidStore(beginInvokeOnMainThread, new ExampleValidator(), true);
store.ProductInfoReceived += (id, price) => Console.WriteLine($"Price of {id}: {price}");
store.ItemPurchased += (id, transaction) => Console.WriteLine($"Purchased {id}: {transaction}");
store.PaymentFailed += (id, transaction, error) => Console.WriteLine($"Purchase of {id} failed: {error}");
store.RequestPrices(new[] { "coins_small", "no_ads" }, new[] { true, false });
store.RequestPayment("no_ads");
// Draining before Dispose lets whatever the store queued run while the store is still live.
// Anything left in the queue would run only at the next drain, after Dispose.
DrainMainThread();
store.Dispose();

// The clock is passed as a function, so each use reads the time afresh rather than a time fixed at
// construction.
var playGames = new GooglePlayGames(beginInvokeOnMainThread, () => DateTime.UtcNow);
playGames.AuthenticateWithUI(() => Console.WriteLine($"Play Games signed in: {playGames.LocalPlayerAlias} ({playGames.LocalPlayerId})"));
// Runs whatever the sign-in queued before the token and achievement calls below are made.
DrainMainThread();
playGames.GetIdToken(token => Console.WriteLine($"Id token's sub: {playGames.Sub}"));
// This posts first_win at -1 and hundred_kills at 42 steps. TorralioPlayGamesService keeps -1 as
// its mark for an unlocked achievement and lists it as unlocked.
playGames.PostAsSteps(new Dictionary<string, int> { { "first_win", -1 }, { "hundred_kills", 42 } });
playGames.LoadAllAsSteps(loaded => Console.WriteLine("Play Games achievements: " + string.Join(", ", loaded.Select(a => $"{a.Key}={a.Value}"))));
// Runs, in queue order, whatever the token request, the posted steps and the load queued.
DrainMainThread();

var gameCenter = new GameCenterStub();
gameCenter.AuthenticateWithUI(() => Console.WriteLine($"Game Center signed in: {gameCenter.LocalPlayerAlias}"));
INativeAchievements achievementsStub = new AchievementsStub();
achievementsStub.LoadAllAsSteps(loaded => Console.WriteLine($"Achievements stub, as steps: {loaded.Count}"));
achievementsStub.LoadAllAsPercents(loaded => Console.WriteLine($"Achievements stub, as percents: {loaded.Count}"));

// The ads share the same main-thread queue as the store and Play Games, so their events also wait
// for a drain.
var ads = new UnityAdsAndroid(beginInvokeOnMainThread);
ads.AdStarted += placement => Console.WriteLine($"Ad started: {placement}");
ads.AdFinished += (placement, shown) => Console.WriteLine($"Ad finished: {placement}, shown {shown}");
ads.AdChangedState += (placement, ready) => Console.WriteLine($"Ad state: {placement}, ready {ready}");
ads.AdReady += placement => Console.WriteLine($"Ad ready: {placement}");
ads.Initialize("1234567", true);
ads.ShowAd("rewardedVideo");
// The pending reward is read only after this drain, so the ad's queued events have all run first.
DrainMainThread();
Console.WriteLine($"Pending reward: {ads.GetPendingRewardPlacementId()}");
AndroidAdvertisingId.Init();
AndroidAdvertisingId.RequestId(id => Console.WriteLine($"Advertising id: {id}"));

// Each call is followed by a read of IsPlayingMusic, so the four lines show the state after play,
// pause, resume and stop in turn.
IAudioPlayer music = new AndroidAudioPlayer();
music.Init();
music.PlayMusic("music.ogg", true, 0.8f);
Console.WriteLine($"Music playing: {music.IsPlayingMusic}");
music.PauseMusic();
Console.WriteLine($"Music paused, playing: {music.IsPlayingMusic}");
music.ResumeMusic();
Console.WriteLine($"Music resumed, playing: {music.IsPlayingMusic}");
music.StopMusic();
Console.WriteLine($"Music stopped, playing: {music.IsPlayingMusic}");

Console.WriteLine($"Package signature check: {AndroidSignChecker.CheckPackageSign()}");

var storeIos = new StoreIOS(beginInvokeOnMainThread);
Console.WriteLine($"iOS can make payments: {storeIos.CanMakePayments()}");
storeIos.RequestPrices(new[] { "coins_small" }, new[] { true });
var backgroundTasks = new IOSBackgroundTasks();
// The id that BeginBackgroundTask returns is what EndBackgroundTask takes to end that same task;
// here it is ended at once.
var taskId = backgroundTasks.BeginBackgroundTask(expired => Console.WriteLine($"iOS background task {expired} expired"));
backgroundTasks.EndBackgroundTask(taskId);
var appController = new IOSMyAppController(beginInvokeOnMainThread);
Console.WriteLine($"iOS safe area inset, top: {appController.GetSafeAreaInset(IOSMyAppController.Edge.Top)}");
// Runs whatever the iOS calls above queued. This is the last drain, so anything queued by the
// alerts below is never run.
DrainMainThread();

INativeAlert windowsAlert = new NativeAlertWin();
windowsAlert.ShowAlert("Quit the game?", "Quit", "Stay", index => Console.WriteLine($"Windows alert: {index}"), false);
INativeAlert androidAlert = new NativeAlertAndroid();
androidAlert.ShowAlert("Rate the game?", "Rate", "Later", index => Console.WriteLine($"Android alert: {index}"), false);

/// <summary>
/// The host's validator: this example has no validation server, so it reports every transaction
/// as not checked.
/// </summary>
internal class ExampleValidator : IAndroidStoreValidator
{
    /// <summary>
    /// It answers at once, within the call, rather than later.
    /// </summary>
    public void AddNewTransaction(string transactionId, string product, string token, string payload, string originalJson, string signature, Action<bool, bool> callback)
    {
        callback(false, false);
    }
}

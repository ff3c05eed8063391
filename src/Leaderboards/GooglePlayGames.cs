/*
 * Connects the game to Google Play Games on Android through a Java plugin singleton, covering
 * sign-in, ID tokens and achievements. The plugin reports back through a JNI proxy, and each
 * report is passed through the injected beginInvokeOnMainThread before any state changes or events
 * are raised. A sign-in result sets the current player and caches the ID token with its expiry.
 * Callers asking for a token either get the cached one or join a single pending refresh.
 * Achievement loads are queued so only one native load runs at a time, and each result goes to the
 * oldest waiting callback.
 */
namespace Leaderboards
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using Newtonsoft.Json.Linq;

    using UnityEngine;

    public class GooglePlayGames : ILeaderboard, INativeAchievements
    {
        /// <summary>
        /// GetServerClientId joins these pieces into the server client ID that is passed to the
        /// plugin's init.
        /// </summary>
        private const string Part2 = "YOUR_CLIENT_ID_PART";
        private const long Part1 = 0L;
        private const string Part3 = "apps.googleusercontent.com";

        /// <summary>
        /// Injected scheduler that runs an action on the main thread. Every state update that
        /// starts from a plugin callback goes through it.
        /// </summary>
        private readonly Action<Action> beginInvokeOnMainThread;
        /// <summary>
        /// Injected clock used to decide whether the cached ID token has expired. It is compared
        /// against an expiry built in UTC.
        /// </summary>
        private readonly Func<DateTime> datetimeProvider;

        private readonly AndroidJavaObject instanceObject;
        private PlayerInfo player;
        private readonly PlayGamesCallbackHandler callbackHandler;

        private Action onUILoginCallback;

        /// <summary>
        /// Callers waiting in GetIdToken. Null means no refresh is in flight, and the list is
        /// cleared after each delivery.
        /// </summary>
        event Action<String> TokenReceived;
        public String IdToken { get { return this.idToken; } }
        public String Sub { get { return this.sub; } }
        private String idToken;
        private DateTime tokenIdExpireDate;
        private String sub;

        public string CachedLocalPlayerIdToken
        {
            get
            {
                // Returns empty when no token is cached or when its exp time has been reached. For
                // example, exp at 10:00 and a clock reading 10:00 gives empty, because the
                // comparison is <=.
                return (String.IsNullOrEmpty(this.idToken) || this.tokenIdExpireDate <= this.datetimeProvider()) ? String.Empty : this.idToken;
            }
        }
        
        public override string LocalPlayerId
        {    
            get 
            {
                return this.player != null ? this.player.LocalPlayerId : String.Empty;
            }
        }

        public override string LocalPlayerAlias
        {
            get
            {
                return this.player != null ? this.player.LocalPlayerAlias : String.Empty;
            }
        }

        public override bool IsAuthenticated
        {
            get
            {
                return this.player != null;
            }
        }

        /// <summary>
        /// Last authentication state that was announced, so SafeRaiseAuthenticationChanged fires
        /// only on real transitions.
        /// </summary>
        private bool prevAuthenticated;

        public override bool LoginIsBeingPresented
        {
            get
            {
                return true;
            }
        }

        public GooglePlayGames(Action<Action> beginInvokeOnMainThread, Func<DateTime> datetimeProvider)
        {
            this.beginInvokeOnMainThread = beginInvokeOnMainThread;
            this.datetimeProvider = datetimeProvider;

            // The proxy is created before init so the plugin already has a handler for connect and
            // achievement callbacks.
            this.callbackHandler = new PlayGamesCallbackHandler(this);

            using (var pluginClass = new AndroidJavaClass("com.torralio.androidlibs.googleplayservices.TorralioPlayGamesService"))
            {
                this.instanceObject = pluginClass.CallStatic<AndroidJavaObject>("getInstance");
                this.instanceObject.Call("init", this.callbackHandler, GetServerClientId());
            }
        }

        public override void AuthenticateWithoutUI()
        {
            this.instanceObject.Call("loginWithoutUI");
        }

        public override void AuthenticateWithUI(Action onCompleted)
        {
            // The callback is stored and run once by CallUILoginCallback, when the plugin later
            // reports either connected or disconnected.
            this.onUILoginCallback = onCompleted;
            this.instanceObject.Call("loginWithUI");
        }

        public override void Dispose()
        {
        }

        private static string GetServerClientId()
        {
            // Produces Part1, a hyphen, Part2, a dot and Part3, in that order.
            return String.Format("{0}-{1}.{2}", Part1, Part2, Part3);
        }

        public void GetIdToken(Action<string> callback)
        {
            // A token counts as missing when it is empty or expired.
            if (String.IsNullOrEmpty(CachedLocalPlayerIdToken))
            {
                // Only the first waiter triggers refreshToken. Later callers just subscribe and
                // receive the same result when GettingTokenHandler runs.
                var isFirst = this.TokenReceived == null;
                this.TokenReceived += callback;
                if (isFirst)
                {
                    this.instanceObject.Call("refreshToken");
                }
            }
            else
            {
                callback(this.CachedLocalPlayerIdToken);
            }
        }

        void GettingTokenHandler(string newIdToken)
        {
            // An empty token, or one equal to the cached token, skips parsing and leaves the
            // expiry and sub unchanged.
            if (!string.IsNullOrEmpty(newIdToken) && !newIdToken.Equals(this.idToken, StringComparison.Ordinal))
            {
                var tokenJobject = ParseIdToken(newIdToken);

                var exp = tokenJobject.Value<Int32>("exp");
                // exp and iat are Unix seconds in UTC. For example, exp 1000 gives 1970-01-01
                // 00:16:40 UTC.
                this.tokenIdExpireDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(exp);

                var iat = tokenJobject.Value<Int32>("iat");
                var issuedAt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(iat);

                var subJson = tokenJobject["sub"];
                this.sub = subJson != null ? subJson.ToString() : null;

                this.idToken = newIdToken;

                Debug.LogFormat("New token received. exp: {0}. iat: {1}.", this.tokenIdExpireDate, issuedAt);
            }

            // Every waiter receives the current cached token, which is empty if none is valid. The
            // list is then cleared, so the next GetIdToken starts a fresh refresh.
            if (this.TokenReceived != null)
            {
                this.TokenReceived(this.CachedLocalPlayerIdToken);
                this.TokenReceived = null;
            }
        }

        private JToken ParseIdToken(string token)
        {
            // Splits a JWT into header, payload and signature, and decodes only the payload.
            string[] parts = token.Split('.');
            if (parts.Length > 2)
            {
                // Converts base64url to standard base64 and pads it with '=' to a multiple of
                // four. For example, a 22-character payload gets two '=' to reach 24.
                parts[1] = parts[1].Replace("-", "+");
                parts[1] = parts[1].Replace("_", "/");
                while (parts[1].Length % 4 != 0)
                {
                    parts[1] += "=";
                }
                byte[] tokenDecodeBytes = Convert.FromBase64String(parts[1]);
                string tokenDecode = Encoding.UTF8.GetString(tokenDecodeBytes);

                return JToken.Parse(tokenDecode);
            }

            // A token with fewer than three parts yields null.
            return null;
        }

        public override void Logout()
        {
            this.instanceObject.Call("logout");
            // The player is cleared later, in OnDisconnected. This call raises the event only if
            // the state already differs from the last one announced.
            SafeRaiseAuthenticationChanged();
        }

        void OnConnected(String idToken)
        {
            var newPlayer = new PlayerInfo();
            // The player details are read from Java on the calling thread, before the hop to the
            // main thread.
            using (var currentPlayer = instanceObject.Call<AndroidJavaObject>("getCurrentPlayer"))
            {
                newPlayer.LocalPlayerId = currentPlayer.Call<string>("getPlayerId");
                newPlayer.LocalPlayerAlias = currentPlayer.Call<string>("getDisplayName");
            }

            this.beginInvokeOnMainThread(() =>
                {
                    Debug.Log("GooglePlayGames OnConnected");

                    // The token is cached before the player is set, so AuthenticationChanged
                    // listeners can already read IdToken.
                    this.GettingTokenHandler(idToken);
                    var playerId = this.player != null ? this.player.LocalPlayerId : null;
                    // When a different account connects, the old player is first cleared and
                    // announced as signed out, and then the new one is announced. Listeners
                    // therefore see two transitions.
                    if (!string.IsNullOrEmpty(playerId)
                        && !string.IsNullOrEmpty(newPlayer.LocalPlayerId)
                        && !playerId.Equals(newPlayer.LocalPlayerId, StringComparison.Ordinal))
                    {
                        this.player = null;
                        SafeRaiseAuthenticationChanged();
                    }
                    this.player = newPlayer;
                    SafeRaiseAuthenticationChanged();
                    CallUILoginCallback();
                });
        }

        void OnDisconnected()
        {
            this.beginInvokeOnMainThread(() => 
                {
                    Debug.Log("GooglePlayGames OnDisconnected");

                    // idToken is cleared first so that the empty-string call hands pending
                    // GetIdToken callers an empty token instead of a stale one.
                    this.idToken = null;
                    GettingTokenHandler(string.Empty);
                    this.player = null;

                    SafeRaiseAuthenticationChanged();
                    CallUILoginCallback();
                });
        }

        void SafeRaiseAuthenticationChanged()
        {
            // Compares against the last announced state, so a call that changes nothing raises
            // nothing.
            if (this.IsAuthenticated == this.prevAuthenticated)
            {
                return;
            }
            this.prevAuthenticated = this.IsAuthenticated;
            this.RaiseAuthenticationChanged();
        }

        void CallUILoginCallback()
        {
            if (onUILoginCallback != null)
            {
                Debug.Log("GooglePlayGames onUILoginCallback");
                onUILoginCallback();
                // Cleared after it runs, so each AuthenticateWithUI callback runs at most once.
                onUILoginCallback = null;
            }
        }

        private class PlayerInfo
        {
            public string LocalPlayerId { get; set; }
            public string LocalPlayerAlias { get; set; }
        }

        /// <summary>
        /// JNI proxy implementing the plugin's callback interface. Java invokes its methods by
        /// name, so they must keep their names and signatures.
        /// </summary>
        private class PlayGamesCallbackHandler : AndroidJavaProxy
        {
            private GooglePlayGames googlePlayGames;

            public PlayGamesCallbackHandler(GooglePlayGames googlePlayGames) : 
                base("com.torralio.androidlibs.googleplayservices.PlayGamesCallbackHandler")
            {
                this.googlePlayGames = googlePlayGames;
            }

            public void OnConnected(string idToken) 
            { 
                googlePlayGames.OnConnected(idToken);
            }
            
            public void OnDisconnected()
            {
                googlePlayGames.OnDisconnected();
            }

            public void OnAchievementsLoaded(AndroidJavaObject info)
            {
                // info exposes parallel arrays of ids and steps, each of length count.
                var count = info.Call<int>("getCount");
                Debug.LogFormat(
                    "PlayGamesCallbackHandler OnAchievementsLoaded, count: {0}",
                    count);

                var dict = new Dictionary<string, int>();
                if (count != 0)
                {
                    var ids = info.Call<string[]>("getIds");
                    var steps = info.Call<int[]>("getStepsArray");
                    for (var i = 0; i < count; i++)
                    {
                        var id = ids[i];
                        var step = steps[i];
                        // Dictionary.Add throws if the same id appears twice.
                        dict.Add(id, step);
                        Debug.LogFormat("loaded ach, id:{0} steps:{1}", id, step);
                    }
                }

                // The dictionary is built on the callback thread and only handed over to the main
                // thread.
                googlePlayGames.beginInvokeOnMainThread(() => googlePlayGames.OnAchievementsLoaded(dict));
            }

            public void OnResetAchievementsFinished(bool success)
            {
                googlePlayGames.beginInvokeOnMainThread(() => googlePlayGames.ResetAllCompleted(success));
            }
        }

        #region Native Achievements

        /// <summary>
        /// First-in, first-out list of callers waiting for an achievement load. Its head is the
        /// caller that the native load in flight will answer.
        /// </summary>
        private readonly List<NativeAchievementsLoadedAsSteps> achsLoadedCallbackQueue
            = new List<NativeAchievementsLoadedAsSteps>();

        public void LoadAllAsPercents(NativeAchievementsLoadedAsPercents callback)
        {
        }

        public void LoadAllAsSteps(NativeAchievementsLoadedAsSteps callback)
        {
            Debug.Log("GooglePlayGames achs LoadAllAsSteps");
            achsLoadedCallbackQueue.Add(callback);
            // A native load starts only when the queue was empty before this call, so overlapping
            // requests do not issue duplicate loads.
            if (achsLoadedCallbackQueue.Count == 1)
            {
                LoadAchievements();
            }
        }

        public void PostAsPercents(Dictionary<string, float> achs)
        {
        }

        public void PostAsSteps(Dictionary<string, int> achs)
        {
            Debug.Log("GooglePlayGames achs PostAsSteps");
            foreach (var ach in achs)
            {
                var id = ach.Key;
                var steps = ach.Value;

                // A step count of -1 means unlock the achievement rather than set its steps.
                if (steps == -1)
                {
                    instanceObject.Call("unlockAchievement", id);
                }
                else
                {
                    this.instanceObject.Call("setAchievementSteps", id, steps);
                }
            }
        }

        public void ResetAll()
        {
            this.instanceObject.Call("resetAchievements");
        }

        public void Show()
        {
            this.instanceObject.Call("displayAchievements");
        }

        /// <summary>
        /// Starts with an empty handler, so raising the event never needs a null check.
        /// </summary>
        public event NativeAchievementsResetCompleted ResetAllCompleted = a => { };

        public bool IsAchievementsInPercents()
        {
            return false;
        }

        // Proxy calls

        void OnAchievementsLoaded(Dictionary<string, int> dict)
        {
            // Each load result goes to the oldest waiting callback. If more callers remain,
            // another load is started for the next one.
            var callback = this.achsLoadedCallbackQueue[0];
            this.achsLoadedCallbackQueue.RemoveAt(0);
            callback(dict);

            if (achsLoadedCallbackQueue.Count != 0)
            {
                LoadAchievements();
            }
        }

        void LoadAchievements()
        {
            bool forceReload = false;
            this.instanceObject.Call("loadAchievements", forceReload);
        }

        #endregion
    }
}

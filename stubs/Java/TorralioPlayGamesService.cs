/*
 * Stand-in for the game's Java Play Games plug-in and the Google Play Games service behind it: one
 * stand-in player, an id token made here (unsigned), and achievements kept per id while signed in.
 * No Google sign-in takes place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace Java
{
    public class TorralioPlayGamesService
    {
        private const int TokenLifetimeSeconds = 3600;

        private static readonly TorralioPlayGamesService instance = new TorralioPlayGamesService();

        private readonly Player player = new Player("g17264550383", "Stand-in Player");
        private readonly Dictionary<string, int> achievements = new Dictionary<string, int>();
        private AndroidJavaProxy handler;
        private bool signedIn;

        /// <summary>What the signed-in player has; none when signed out.</summary>
        private Dictionary<string, int> SignedInAchievements
        {
            get { return this.signedIn ? this.achievements : new Dictionary<string, int>(); }
        }

        public static TorralioPlayGamesService getInstance() { return instance; }

        public void init(AndroidJavaProxy handler, string clientId) { this.handler = handler; }

        public void loginWithUI()
        {
            this.signedIn = true;
            this.refreshToken();
        }

        /// <summary>Signs in again only where this process signed in before and did not log out.</summary>
        public void loginWithoutUI() { this.refreshToken(); }

        public void refreshToken()
        {
            if (this.signedIn)
            {
                this.handler.Invoke("OnConnected", new object[] { this.MakeIdToken() });
            }
            else
            {
                this.handler.Invoke("OnDisconnected", new object[0]);
            }
        }

        public void logout()
        {
            this.signedIn = false;
            this.handler.Invoke("OnDisconnected", new object[0]);
        }

        public Player getCurrentPlayer() { return this.signedIn ? this.player : null; }

        public void setAchievementSteps(string id, int steps)
        {
            if (this.signedIn)
            {
                this.achievements[id] = steps;
            }
        }

        /// <summary>Kept as -1, the code's own mark for an unlocked achievement.</summary>
        public void unlockAchievement(string id) { this.setAchievementSteps(id, -1); }

        public void loadAchievements(bool forceReload)
        {
            var loaded = this.SignedInAchievements;
            this.handler.Invoke("OnAchievementsLoaded", new object[] { new AchievementsInfo(loaded.Keys.ToArray(), loaded.Values.ToArray()) });
        }

        public void resetAchievements()
        {
            if (this.signedIn)
            {
                this.achievements.Clear();
            }
            this.handler.Invoke("OnResetAchievementsFinished", new object[] { this.signedIn });
        }

        public void displayAchievements()
        {
            Console.WriteLine("Achievements:");
            foreach (var achievement in this.SignedInAchievements)
            {
                Console.WriteLine("  {0}: {1}", achievement.Key, achievement.Value == -1 ? "unlocked" : achievement.Value + " steps");
            }
        }

        /// <summary>Three base64url parts joined by '.': a header, the claims and an empty signature.</summary>
        private string MakeIdToken()
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var header = new { alg = "RS256", typ = "JWT" };
            // Unlike a Google id token, these claims carry no iss or aud, so any check of issuer
            // or audience fails on it. With iat 1000, exp is 4600.
            var claims = new { sub = this.player.getPlayerId(), iat = now, exp = now + TokenLifetimeSeconds, jti = Guid.NewGuid().ToString("N") };
            return Base64Url(header) + "." + Base64Url(claims) + ".";
        }

        private static string Base64Url(object json)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(json))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public class Player
        {
            private readonly string id;
            private readonly string displayName;

            public Player(string id, string displayName)
            {
                this.id = id;
                this.displayName = displayName;
            }

            public string getPlayerId() { return this.id; }

            public string getDisplayName() { return this.displayName; }
        }

        public class AchievementsInfo
        {
            private readonly string[] ids;
            private readonly int[] steps;

            public AchievementsInfo(string[] ids, int[] steps)
            {
                this.ids = ids;
                this.steps = steps;
            }

            public int getCount() { return this.ids.Length; }

            public string[] getIds() { return this.ids; }

            public int[] getStepsArray() { return this.steps; }
        }
    }
}

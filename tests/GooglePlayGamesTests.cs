/*
 * Tests GooglePlayGames with an injected dispatcher and clock. The first test dispatches inline.
 * The others enqueue onto mainThread and call Drain, so they can count how many requests were
 * merged before any of them runs. Moving the now field steps the clock past the id token's expiry.
 * Sign-in survives across instances: a fresh object signs in without UI after another has signed
 * in with UI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Leaderboards;
using Newtonsoft.Json.Linq;
using Xunit;

public class GooglePlayGamesTests
{
    private readonly Queue<Action> mainThread = new Queue<Action>();
    private DateTime now = DateTime.UtcNow;

    [Fact]
    public void SignsInWithAndWithoutUiAndLogsOut()
    {
        var games = new GooglePlayGames(action => action(), () => this.now);
        // Logout first clears any saved sign-in, so the silent sign-in that follows fails.
        games.Logout();
        games.AuthenticateWithoutUI();
        Assert.False(games.IsAuthenticated);

        var changes = 0;
        var completed = 0;
        games.AuthenticationChanged += () => changes++;
        games.AuthenticateWithUI(() => completed++);
        Assert.Equal((1, 1), (changes, completed));
        Assert.Equal(("g17264550383", "Stand-in Player"), (games.LocalPlayerId, games.LocalPlayerAlias));

        var next = new GooglePlayGames(action => action(), () => this.now);
        var nextChanges = 0;
        next.AuthenticationChanged += () => nextChanges++;
        next.AuthenticateWithoutUI();
        Assert.True(next.IsAuthenticated);
        next.Logout();
        Assert.False(next.IsAuthenticated);
        // The silent sign-in and the logout each raise AuthenticationChanged once, which gives
        // two.
        Assert.Equal(2, nextChanges);
    }

    [Fact]
    public void IdTokenIsCachedUntilExpiryThenRefreshedOnceForAllCallers()
    {
        var games = this.SignedIn();
        string token = null;
        games.GetIdToken(received => token = received);
        // The token's second dot-separated part is base64url JSON. Base64 converts it so Convert
        // can decode it, and its sub claim must equal Sub.
        var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(Base64(token.Split('.')[1]))));
        Assert.Equal(games.IdToken, token);
        Assert.Equal((string)claims["sub"], games.Sub);

        // exp counts Unix seconds. The cache still returns the token one second before expiry and
        // returns empty from that instant on.
        var expiry = DateTime.UnixEpoch.AddSeconds((long)claims["exp"]);
        this.now = expiry.AddSeconds(-1);
        Assert.Equal(token, games.CachedLocalPlayerIdToken);
        this.now = expiry;
        Assert.Empty(games.CachedLocalPlayerIdToken);

        var answers = new List<string>();
        games.GetIdToken(answers.Add);
        games.GetIdToken(answers.Add);
        // Two requests made while the token is expired queue one refresh, and both callers receive
        // the new token once it runs.
        Assert.Single(this.mainThread);
        this.now = DateTime.UtcNow;
        this.Drain();
        Assert.NotEqual(token, games.IdToken);
        Assert.Equal(new[] { games.IdToken, games.IdToken }, answers);
    }

    [Fact]
    public void AchievementsPostAsStepsLoadInOrderShowAndReset()
    {
        var games = this.SignedIn();
        games.ResetAll();
        this.Drain();
        Assert.False(games.IsAchievementsInPercents());

        games.PostAsSteps(new Dictionary<string, int> { { "first", 3 }, { "second", -1 } });
        var answers = new List<Dictionary<string, int>>();
        games.LoadAllAsSteps(loaded =>
        {
            answers.Add(loaded);
            games.PostAsSteps(new Dictionary<string, int> { { "first", 4 } });
        });
        games.LoadAllAsSteps(answers.Add);
        // Both loads share one queued request. The first callback posts first=4 and the second
        // callback already sees it, so callbacks run in order against the current state.
        Assert.Single(this.mainThread);
        this.Drain();
        Assert.Equal(new Dictionary<string, int> { { "first", 3 }, { "second", -1 } }, answers[0]);
        Assert.Equal(new Dictionary<string, int> { { "first", 4 }, { "second", -1 } }, answers[1]);

        var shown = new StringWriter();
        var output = Console.Out;
        Console.SetOut(shown);
        games.Show();
        Console.SetOut(output);
        // Show writes each achievement to the console as "name: n steps".
        Assert.Contains("first: 4 steps", shown.ToString());

        bool? reset = null;
        games.ResetAllCompleted += success => reset = success;
        games.ResetAll();
        games.LoadAllAsSteps(answers.Add);
        // ResetAll completes only when the queue is drained, and a load queued after it gets an
        // empty dictionary.
        Assert.Null(reset);
        this.Drain();
        Assert.True(reset);
        Assert.Empty(answers[2]);
    }

    /// <summary>
    /// Signs in with UI through the queued dispatcher and then drains it, so each caller starts
    /// authenticated with an empty queue.
    /// </summary>
    private GooglePlayGames SignedIn()
    {
        var games = new GooglePlayGames(this.mainThread.Enqueue, () => this.now);
        games.AuthenticateWithUI(() => { });
        this.Drain();
        return games;
    }

    private void Drain()
    {
        while (this.mainThread.Count > 0)
        {
            this.mainThread.Dequeue()();
        }
    }

    private static string Base64(string base64Url)
    {
        var base64 = base64Url.Replace('-', '+').Replace('_', '/');
        // Pads the length to a multiple of four. A 22-character part gets (4 - 22 % 4) % 4 = 2 '='
        // signs, and a 24-character part gets none.
        return base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
    }
}

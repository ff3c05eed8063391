/*
 * Exercises GameCenterStub sign-in and AchievementsStub. Signing in with UI writes the chosen
 * player index to gc_logged_in.txt under Application.persistentDataPath. A new instance that signs
 * in without UI reads that file back, and Logout deletes it, so separate instances share state
 * only through the file.
 */
using System.Collections.Generic;
using System.IO;
using Leaderboards;
using UnityEngine;
using Xunit;

// The engine stand-in and src/ keep static state (paths, singletons), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameCenterTests
{
    [Fact]
    public void SignsInWithUiRemembersThePlayerSignsAndLogsOut()
    {
        // A fresh temporary folder for each run keeps the login file from carrying over.
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        var file = Path.Combine(Application.persistentDataPath, "gc_logged_in.txt");
        // Index 1 is what gets written to the file, and it selects the second alias set,
        // "AliasStub2".
        var gameCenter = new GameCenterStub { StubPlayerIndex = 1 };
        var changes = 0;
        var completed = false;
        gameCenter.AuthenticationChanged += () => changes++;

        gameCenter.AuthenticateWithUI(() => completed = true);

        Assert.Equal("1", File.ReadAllText(file));
        // AuthenticationChanged fires once, and the completion callback runs before
        // AuthenticateWithUI returns.
        Assert.Equal((1, true), (changes, completed));
        Assert.Equal(("G:8338346968", "AliasStub2", "DisplayNameStub2"), (gameCenter.LocalPlayerId, gameCenter.LocalPlayerAlias, gameCenter.LocalPlayerDisplayName));

        var next = new GameCenterStub();
        next.AuthenticateWithoutUI();
        Assert.Equal("AliasStub2", next.LocalPlayerAlias);

        (bool success, string signature, string salt, ulong timestamp) signed = default;
        next.IdentityVerificationSignatureGeneratedIos += (success, url, signature, salt, timestamp) => signed = (success, signature, salt, timestamp);
        next.GenerateIdentityVerificationSignature();
        // The signature event is raised synchronously. Only the start of the signature is
        // compared, while the salt and timestamp are compared exactly.
        Assert.StartsWith("Crutm0gdT2t3", signed.signature);
        Assert.Equal((true, "Uy4sPg==", 1492185244892UL), (signed.success, signed.salt, signed.timestamp));

        next.Logout();
        Assert.False(next.IsAuthenticated);
        Assert.False(File.Exists(file));
        var signedOut = new GameCenterStub();
        signedOut.AuthenticateWithoutUI();
        // After Logout the file is gone, so a new instance cannot sign in silently and reports an
        // empty player id.
        Assert.False(signedOut.IsAuthenticated);
        Assert.Equal(string.Empty, signedOut.LocalPlayerId);
    }

    [Fact]
    public void AchievementsStubLoadsNothingAndResets()
    {
        INativeAchievements achievements = new AchievementsStub();
        Dictionary<string, int> steps = null;
        Dictionary<string, float> percents = null;
        bool? reset = null;
        achievements.ResetAllCompleted += success => reset = success;

        // Both loads return empty dictionaries rather than null, and ResetAll reports success
        // through ResetAllCompleted.
        achievements.LoadAllAsSteps(loaded => steps = loaded);
        achievements.LoadAllAsPercents(loaded => percents = loaded);
        achievements.ResetAll();

        Assert.Empty(steps);
        Assert.Empty(percents);
        Assert.True(reset);
    }
}

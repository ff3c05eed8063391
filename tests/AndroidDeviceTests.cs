/*
 * Drives the Android audio player, the native alert and the package-sign check inside a plain test
 * process. The player reads from a StreamingAssets folder under the test base directory, so the
 * test writes a file there first. The alert prints to Console.Out and reads the pressed button
 * from Console.In, and the test redirects both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Audio;
using Plugins.Utils;
using Xunit;

public class AndroidDeviceTests
{
    [Fact]
    public void MusicPlaysPausesResumesAndStops()
    {
        var assets = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Directory.CreateDirectory(assets);
        // Sixteen zero bytes are enough, because only the play state is checked and nothing is
        // decoded.
        File.WriteAllBytes(Path.Combine(assets, "test-music.ogg"), new byte[16]);
        IAudioPlayer player = new AndroidAudioPlayer();
        player.Init();

        player.PlayMusic("test-music.ogg", true, 0.5f);
        Assert.True(player.IsPlayingMusic);
        player.PauseMusic();
        Assert.False(player.IsPlayingMusic);
        player.ResumeMusic();
        Assert.True(player.IsPlayingMusic);
        player.StopMusic();
        Assert.False(player.IsPlayingMusic);
        // A name with no matching file under StreamingAssets throws FileNotFoundException.
        Assert.Throws<FileNotFoundException>(() => player.PlayMusic("missing.ogg", false, 1f));
    }

    [Fact]
    public void AndroidAlertCallsBackThePressedButton()
    {
        INativeAlert alert = new NativeAlertAndroid();
        var clicks = new List<int>();
        var shown = new StringWriter();
        var output = Console.Out;
        Console.SetOut(shown);
        // Input "1" and "2" select the first and second buttons, reported as indexes 0 and 1. The
        // third alert meets end of input and also reports 1.
        Console.SetIn(new StringReader("1\n2\n"));

        alert.ShowAlert("Leave the game?", "Stay", "Leave", clicks.Add, false);
        alert.ShowAlert("Leave the game?", "Stay", "Leave", clicks.Add, false);
        alert.ShowAlert("Leave the game?", "Stay", "Leave", clicks.Add, false);

        // Console.Out is shared process-wide, so it is restored before the asserts run.
        Console.SetOut(output);
        Assert.Equal(new[] { 0, 1, 1 }, clicks);
        Assert.Contains("Leave the game?\n1) Stay\n2) Leave", shown.ToString());
    }

    [Fact]
    public void PackageSignCheckFailsOnTheStandInDevice()
    {
        var errors = new StringWriter();
        var error = Console.Error;
        Console.SetError(errors);

        // The check returns false here and writes nothing to Console.Error.
        Assert.False(AndroidSignChecker.CheckPackageSign());

        Console.SetError(error);
        Assert.Empty(errors.ToString());
    }
}

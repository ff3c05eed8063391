/*
 * Checks the dummy alert, the UTF-8 native string helpers and the iOS background tasks, all
 * without a device.
 */
using System;
using System.Runtime.InteropServices;
using Plugins;
using Plugins.Utils;
using Xunit;

public class UtilsTests
{
    [Fact]
    public void DummyAlertCallsBackTheFirstButton()
    {
        INativeAlert alert = new NativeAlertDummy();
        int? clicked = null;
        // The dummy reports button index 0 before ShowAlert returns.
        alert.ShowAlert("message", "Yes", "No", index => clicked = index, false);
        Assert.Equal(0, clicked);
    }

    [Fact]
    public void Utf8StringsRoundTripThroughNativeMemory()
    {
        // Accented letters, CJK characters and a four-byte emoji must all round-trip. The caller
        // owns the memory and frees it with Marshal.FreeHGlobal.
        var native = StringUtils.AllocNativeUtf8FromString("Grüße, 世界 🎮");
        Assert.Equal("Grüße, 世界 🎮", StringUtils.GetStringFromNativeUtf8(native));
        Marshal.FreeHGlobal(native);

        // IntPtr.Zero gives null, while an allocated empty string gives an empty string.
        Assert.Null(StringUtils.GetStringFromNativeUtf8(IntPtr.Zero));
        var empty = StringUtils.AllocNativeUtf8FromString(string.Empty);
        Assert.Equal(string.Empty, StringUtils.GetStringFromNativeUtf8(empty));
        Marshal.FreeHGlobal(empty);
    }

    [Fact]
    public void BackgroundTaskCanBeBegunAgainBeforeTheFirstEnds()
    {
        var tasks = new IOSBackgroundTasks();
        // Tasks may overlap and can be ended in reverse order; the test passes if nothing throws.
        var first = tasks.BeginBackgroundTask(expired => { });
        var second = tasks.BeginBackgroundTask(expired => { });
        tasks.EndBackgroundTask(second);
        tasks.EndBackgroundTask(first);
    }
}

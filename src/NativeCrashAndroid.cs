/*
 * Calls a NativeCrash method on the current Unity activity through JNI, and both references are
 * disposed afterward.
 */
using UnityEngine;

public class NativeCrashAndroid : INativeCrash
{
    public void Crash()
    {
        using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (var activity = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                activity.Call("NativeCrash");
            }
        }
    }
}

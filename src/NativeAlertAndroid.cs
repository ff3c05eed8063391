/*
 * Shows a two-button Android AlertDialog and reports the choice as 0 for the positive button and 1
 * for anything else. The click handler holds the activity and builder references and disposes them
 * once a choice is reported. The dialog is shown on the Android UI thread.
 */
using Leaderboards;

using UnityEngine;

public class NativeAlertAndroid : INativeAlert
{
    /// <summary>
    /// Values of DialogInterface.BUTTON_POSITIVE and BUTTON_NEGATIVE, which arrive as onClick's
    /// which argument.
    /// </summary>
    private const int Positive = -1;
    private const int Negative = -2;
    
    private class DialogOnClickHandler : AndroidJavaProxy
    {
        private AndroidJavaObject activity;
        private AndroidJavaObject builder;
        private NativeAlertCallbackButtonClicked callback;
        
        public DialogOnClickHandler(AndroidJavaObject activity, AndroidJavaObject builder, NativeAlertCallbackButtonClicked callback) 
            : base("android.content.DialogInterface$OnClickListener") {
            this.activity = activity;
            this.builder = builder;
            this.callback = callback;
        }
        
        public void onClick(AndroidJavaObject dialog, int which) {
            Debug.LogFormat("onClick. which={0}", which);
            // Any value other than the positive button reports 1, including a cancel routed here.
            this.callback(which == Positive ? 0 : 1);
            // The Java references are released once the choice has been reported.
            activity.Dispose();
            builder.Dispose();
        }
    }

    private class DialogOnCancelHandler : AndroidJavaProxy
    {
        private DialogOnClickHandler clickHandler;

        public DialogOnCancelHandler(DialogOnClickHandler clickHandler)
            : base("android.content.DialogInterface$OnCancelListener") {
            this.clickHandler = clickHandler;
        }

        public void onCancel(AndroidJavaObject dialog) {
            // A cancel is reported through the click path as the negative button, so the callback
            // still receives a choice.
            this.clickHandler.onClick(dialog, Negative);
        }
    }

    public void ShowAlert(
        string message,
        string positiveButtonText,
        string negativeButtonText,
        NativeAlertCallbackButtonClicked callback,
		bool highlightNegativeButton)
    {
        AndroidJavaObject activity;
        using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            activity = actClass.GetStatic<AndroidJavaObject>("currentActivity");
        }

        // builder and activity are not disposed here; the click handler owns them and disposes
        // them.
        var builder = new AndroidJavaObject("android.app.AlertDialog$Builder", activity);
        var handler = new DialogOnClickHandler(activity, builder, callback);
        
        builder.Call<AndroidJavaObject>("setMessage", message);
        builder.Call<AndroidJavaObject>("setCancelable", true);
        // One handler serves both buttons and tells them apart by which.
        builder.Call<AndroidJavaObject>("setPositiveButton", positiveButtonText, handler);
        builder.Call<AndroidJavaObject>("setNegativeButton", negativeButtonText, handler);
        builder.Call<AndroidJavaObject>("setOnCancelListener", new DialogOnCancelHandler(handler));
        
        // Dialogs must be shown on the Android UI thread, so show is posted through runOnUiThread.
        activity.Call(
            "runOnUiThread",
            new AndroidJavaRunnable(() => { builder.Call<AndroidJavaObject>("show"); })
        );
    }
}

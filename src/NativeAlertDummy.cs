/*
 * Alert that shows nothing: it logs the message and button texts and at once reports the positive
 * choice, 0, to the callback.
 */
using UnityEngine;

public class NativeAlertDummy : INativeAlert
{
    void INativeAlert.ShowAlert(
        string message,
        string positiveButtonText,
        string negativeButtonText,
        NativeAlertCallbackButtonClicked callback,
		bool highlightNegativeButton)
    {
        Debug.Log(string.Format("NativeAlertDummy.ShowAlert {0} {1} {2}", message, positiveButtonText, negativeButtonText));
        callback(0);
    }
}

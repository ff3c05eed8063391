/// <summary>
/// Declares a native two-button alert that reports the clicked button's index through a callback.
/// </summary>
public interface INativeAlert {
	void ShowAlert(string message, string positiveButtonText,string negativeButtonText, NativeAlertCallbackButtonClicked callback, bool highlightNegativeButton);
}

public delegate void NativeAlertCallbackButtonClicked(int buttonIndex);

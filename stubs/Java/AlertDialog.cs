/*
 * Stand-in for Android's AlertDialog and its Builder: show() writes the message and both buttons
 * to standard output and reads the pressed button as one line from standard input.
 */
using System;
using UnityEngine;

namespace Java
{
    public class AlertDialog
    {
        public const int BUTTON_POSITIVE = -1;
        public const int BUTTON_NEGATIVE = -2;

        public class Builder
        {
            private string message;
            private string positiveText;
            private string negativeText;
            private AndroidJavaProxy positiveListener;
            private AndroidJavaProxy negativeListener;
            private AndroidJavaProxy cancelListener;

            public Builder(Activity activity)
            {
            }

            public Builder setMessage(string message) { this.message = message; return this; }

            public Builder setCancelable(bool cancelable) { return this; }

            public Builder setPositiveButton(string text, AndroidJavaProxy listener)
            {
                this.positiveText = text;
                this.positiveListener = listener;
                return this;
            }

            public Builder setNegativeButton(string text, AndroidJavaProxy listener)
            {
                this.negativeText = text;
                this.negativeListener = listener;
                return this;
            }

            public Builder setOnCancelListener(AndroidJavaProxy listener)
            {
                this.cancelListener = listener;
                return this;
            }

            /// <summary>
            /// "1" presses the positive button, "2" the negative; end of input or any other line
            /// cancels the dialog, calling the cancel listener when one is set.
            /// </summary>
            public AlertDialog show()
            {
                var dialog = new AlertDialog();
                Console.WriteLine("{0}\n1) {1}\n2) {2}", this.message, this.positiveText, this.negativeText);
                var answer = Console.In.ReadLine();
                if (answer == "1")
                {
                    this.positiveListener.Invoke("onClick", new object[] { dialog, BUTTON_POSITIVE });
                }
                else if (answer == "2")
                {
                    this.negativeListener.Invoke("onClick", new object[] { dialog, BUTTON_NEGATIVE });
                }
                else if (this.cancelListener != null)
                {
                    this.cancelListener.Invoke("onCancel", new object[] { dialog });
                }
                return dialog;
            }
        }
    }
}

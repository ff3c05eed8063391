/*
 * Stand-in for the game's native Windows alert plug-in (NativeAlertWin): the box is a prompt on
 * standard output, answered by one line of standard input. "1" presses the positive button
 * (index 0); any other answer, or end of input, closes the box (index 1).
 */
#include <stdio.h>
#include <unistd.h>

typedef void (*NativeAlertCallbackButtonClicked)(int buttonIndex);

void NativeAlertShow(const char *title, const char *message, const char *positiveButtonText,
                     const char *negativeButtonText, NativeAlertCallbackButtonClicked cb)
{
    char answer[16];
    size_t length = 0;
    char c;

    printf("%s\n%s\n1) %s\n2) %s\n", title, message, positiveButtonText, negativeButtonText);
    fflush(stdout);
    /* One byte at a time, so that no more than this line is taken from standard input. */
    while (read(STDIN_FILENO, &c, 1) == 1 && c != '\n')
    {
        if (length < sizeof(answer) - 1)
        {
            answer[length++] = c;
        }
    }
    answer[length] = '\0';
    cb(answer[0] == '1' && answer[1] == '\0' ? 0 : 1);
}

/*
 * Checks the example program's alert output and its exit code. RunExample starts Example.dll from
 * the test directory with the dotnet host. It writes the given input, closes standard input, and
 * returns the exit code together with the captured standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Runs the built example as a child process, where standard input can be given to it.</summary>
public class ExampleTests
{
    [Fact]
    public void AlertsAnswerFromStandardInputAndTheExampleEnds()
    {
        var (exitCode, output) = RunExample("1\n2\n");

        Assert.Equal(0, exitCode);
        // Given "1", the alert prints its message and two numbered buttons and reports index 0.
        // The second alert reads "2" and reports 1.
        Assert.Contains("Quit the game?\n1) Quit\n2) Stay\nWindows alert: 0\n", output);
        Assert.Contains("Android alert: 1\n", output);
    }

    [Fact]
    public void WindowsAlertIsClosedAtEndOfInput()
    {
        // With no input at all, the Windows alert reports 1 when it reaches end of input.
        var (exitCode, output) = RunExample(string.Empty);

        Assert.Equal(0, exitCode);
        Assert.Contains("Windows alert: 1\n", output);
        Assert.Contains("Android alert: 1\n", output);
    }

    [Fact]
    public void CrashEndsTheProcess()
    {
        var (exitCode, output) = RunExample(string.Empty, "crash");

        Assert.NotEqual(0, exitCode);
        Assert.Empty(output);
    }

    private static (int exitCode, string output) RunExample(string input, params string[] args)
    {
        // DOTNET_HOST_PATH is used when it is set; otherwise "dotnet" is resolved from the PATH.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
        args.ToList().ForEach(start.ArgumentList.Add);
        using (var process = Process.Start(start))
        {
            process.StandardInput.Write(input);
            // Closing stdin gives the child an end of input, and the empty-input test depends on
            // that.
            process.StandardInput.Close();
            // Stderr is read asynchronously while stdout is read to the end, so a full stderr pipe
            // cannot stall the child.
            var errors = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            errors.Wait();
            return (process.ExitCode, output);
        }
    }
}

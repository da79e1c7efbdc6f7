/*
 * Runs a program without a shell or window, captures both of its output streams, and waits for it
 * to exit before reporting.
 */
using System.Diagnostics;

namespace Starfish.Common.Shell
{
    /// <summary>
    /// Runs a program to its end and answers whether it succeeded and what it printed.
    /// </summary>
    public static class ShellCommand
    {
        public static ShellResponse Run(string program, string arguments)
        {
            var info = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            using (var process = Process.Start(info))
            {
                // Standard error is read in the background while standard output is read here.
                // This way a child that fills either pipe cannot stall both processes.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                // The output is stdout followed by stderr, not the order in which they were
                // printed. Only exit code 0 counts as success.
                return new ShellResponse(process.ExitCode == 0, output + error.Result);
            }
        }
    }

    public class ShellResponse
    {
        public ShellResponse(bool success, string output)
        {
            Success = success;
            Output = output;
        }

        public bool Success { get; private set; }

        public string Output { get; private set; }
    }
}

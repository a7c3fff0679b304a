/*
 * Starts an external program with no window and with its standard output captured, waits up to a
 * timeout, and returns the exit code and the output. A process still running at the timeout is
 * killed and reported as -1 with empty output. The two wrappers only build an absolute path under
 * the Windows system directory before handing off to RunProcess.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace TbtDchInstallerShared
{
    public class ProcessRunner
    {
        public static int RunProcess(string fileName, string args, out string output, ILogger logger = null, int timeoutMs = 60 * 1000)
        {
            logger?.Log("Running process - " + fileName + " with args - " + args);
            using (var process = new Process())
            {
                process.StartInfo = new ProcessStartInfo
                {
                    Arguments = args,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = fileName,
                    RedirectStandardOutput = true
                };

                process.Start();
                logger?.Log("Process started");

                // Read in the background, so a child that keeps its standard output open still
                // times out.
                var outputReader = process.StandardOutput.ReadToEndAsync();

                // The return value of WaitForExit is ignored; HasExited below decides which path
                // is taken.
                process.WaitForExit(timeoutMs);

                if (process.HasExited)
                {
                    // Result blocks until the background read reaches the end of the output
                    // stream.
                    output = outputReader.Result;
                    logger?.Log("Finished running process " + fileName + " with args - " + args);
                    logger?.Log("--------------------------------------------------------");
                    logger?.Log("Process output:");
                    logger?.Log(output);
                    logger?.Log("--------------------------------------------------------");
                    return process.ExitCode;
                }

                logger?.Log($"The process is still running after {timeoutMs}ms. killing it");
                process.Kill();
            }

            // Reached only after Kill, so callers cannot tell this -1 apart from a child that
            // itself exits with -1.
            output = string.Empty;
            return -1;
        }

        public static int RunSystemToolInProcess(string toolName, string args, out string output, ILogger logger = null, int timeoutMs = 60 * 1000)
        {
            return RunProcess(_PrependWithSystemDirectory(toolName), args, out output, logger, timeoutMs);
        }

        public static int RunPowerShellInProcess(string args, out string output, ILogger logger = null, int timeoutMs = 60 * 1000)
        {
            return RunProcess(_PrependWithSystemDirectory(@"WindowsPowerShell\v1.0\powershell.exe"), args, out output, logger, timeoutMs);
        }

        /// <summary>
        /// Example: "sc.exe" becomes Environment.SystemDirectory + "\sc.exe"; the tool name may
        /// include subfolders, as the PowerShell path does.
        /// </summary>
        private static string _PrependWithSystemDirectory(string toolName)
        {
            return System.Environment.SystemDirectory + @"\" + toolName;
        }
    }
}

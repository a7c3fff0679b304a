/*
 * Build-side helpers: finding the newest WixSharp WiX binaries under ..\packages, signing a file
 * through a batch script run by cmd.exe, reading the driver version from an INF file, and quoting
 * a process argument.
 */
using System;
using System.IO;
using System.Linq;

namespace TbtDchInstallerShared
{
    public class Utilities
    {
        public static string GetWixBinariesPath()
        {
            // Matching folders are ranked by the dotted number in their names, parsed as a
            // Version, so "WixSharp.wix.bin.3.11.2" beats "WixSharp.wix.bin.3.9.0". Every match
            // must contain such a number, or the Version constructor throws.
            var wixBinariesPath = Directory.GetDirectories(@"..\packages", "*WixSharp.wix.bin*");
            if (!wixBinariesPath.Any())
            {
                throw new DirectoryNotFoundException("Wix binaries aren't found in packages");
            }

            // Use the latest version of Wix tools
            return Path.GetFullPath(wixBinariesPath.OrderByDescending(d => new Version(System.Text.RegularExpressions.Regex.Match(Path.GetFileName(d), @"\d+(\.\d+)+").Value)).ElementAt(0) + @"\tools\bin");
        }

        public static void SignFile(string filepath, ILogger logger)
        {
            logger.Log("Signing " + filepath);

            var solutionDir = Path.Combine(Environment.CurrentDirectory, "..");
            var signCommand = "/C " + TbtDchInstallerConfig.SignFileScriptPath + " " +
                                WrapArgWithQuotesForRunProcess(solutionDir) + " " +
                                WrapArgWithQuotesForRunProcess(filepath);

            // The credentials file must hold at least two space-separated tokens; the first two
            // are added to the command as extra script arguments.
            if (File.Exists(TbtDchInstallerConfig.SignCredentialsFilePath))
            {
                using (var sr = new StreamReader(TbtDchInstallerConfig.SignCredentialsFilePath))
                {
                    var credentials = sr.ReadToEnd().Split(' ');
                    signCommand += " " + credentials[0] + " " + credentials[1];
                }
            }

            string output;
            // No logger is passed, so only the output is logged here; a timeout returns -1 and so
            // also throws below.
            var exitCode = ProcessRunner.RunProcess("cmd.exe", signCommand, out output);
            logger.Log(output);
            if (exitCode != 0)
            {
                throw new Exception("Failed to sign " + filepath);
            }
        }

        public static string GetDriverVersionFromInf(string infPath)
        {
            using (var inf = File.OpenText(infPath))
            {
                var strInf = inf.ReadToEnd();
                var rgx = new System.Text.RegularExpressions.Regex(@"DriverVer.*,(?<driverVer>\d+\.\d+\.\d+\.\d+)");
                var res = rgx.Match(strInf);

                if (!res.Success)
                {
                    throw new System.Data.VersionNotFoundException("Driver version wasn't found in the " + infPath);
                }

                return res.Groups["driverVer"].Value;
            }
        }

        public static string WrapArgWithQuotesForRunProcess(string arg)
        {
            // Adds only surrounding quotes, so a path with spaces stays one argument for cmd.exe.
            return "\"" + arg + "\"";
        }
    }
}

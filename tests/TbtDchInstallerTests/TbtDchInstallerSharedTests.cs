/*
 * Exercises the shared installer helpers: console and file logging, process running with a
 * timeout, the language code list, WiX tool path lookup, file signing and INF version parsing.
 * Tests that depend on the working directory or console output go through _InDirectory and
 * _CaptureConsole. Both helpers swap a process-wide value and restore it in a finally block, even
 * when an assertion throws.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using TbtDchInstallerShared;
using Xunit;

namespace TbtDchInstallerTests
{
    /// <summary>
    /// One class, so the tests that change the current directory or the console never run in
    /// parallel.
    /// </summary>
    public class TbtDchInstallerSharedTests
    {
        [Fact]
        public void Log_WritesNameTimeShortCallSiteAndMessage()
        {
            var output = _CaptureConsole(() =>
                new ConsoleLogger("TEST").Log("hello", "Caller", @"C:\src\Shared\ConsoleLogger.cs", 42));

            // The call-site path is expected to be cut to its last two segments, so
            // C:\src\Shared\ConsoleLogger.cs appears as Shared\ConsoleLogger.cs; Multiline lets ^
            // and $ match one line inside the captured text.
            Assert.Matches(new Regex(@"^TEST: \d\d:\d\d:\d\d\.\d{3} \[Caller@Shared\\ConsoleLogger\.cs:42\] hello$", RegexOptions.Multiline), output);
        }

        [Fact]
        public void Dispose_WritesLoggedLinesToOneTempFile()
        {
            // A GUID in the logger name keeps the temp-file search below from matching files left
            // by other runs.
            var name = "TEST-" + Guid.NewGuid().ToString("N");
            using (var logger = new ConsoleLogger(name, storeToFile: true))
            {
                logger.Log("first");
                logger.Log("second");
            }

            // The pattern expects the logger name, then _log_, then six two-digit date and time
            // fields; Assert.Single fails if disposing wrote no file or several.
            var logFile = Assert.Single(Directory.GetFiles(Path.GetTempPath(), name + "_log_????_??_??_??_??_??.txt"));
            var lines = File.ReadAllLines(logFile);
            File.Delete(logFile);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("] first", lines[0]);
            Assert.EndsWith("] second", lines[1]);
        }

        [Fact]
        public void RunProcess_ReturnsExitCodeAndOutput()
        {
            string output;
            // Needs a POSIX sh on the path; the script prints one line and exits with 3, so the
            // exit code and the captured standard output are both checked.
            Assert.Equal(3, ProcessRunner.RunProcess("sh", "-c \"echo out; exit 3\"", out output));
            Assert.Equal("out\n", output);
        }

        [Fact]
        public void RunProcess_KillsProcessStillRunningAfterTimeout()
        {
            string output;
            // The sleep outlasts the 200 ms timeout, so the expected result is -1 with empty
            // output, even though out was already echoed.
            Assert.Equal(-1, ProcessRunner.RunProcess("sh", "-c \"echo out; sleep 10\"", out output, timeoutMs: 200));
            Assert.Equal(string.Empty, output);
        }

        [Fact]
        public void LanguagesToCodesString_JoinsCultureNamesInOrder()
        {
            Assert.Equal("en-US,de-DE,es-ES,fr-FR,it-IT,ja-JP,ko-KR,pt-BR,zh-CN,zh-TW,zh-HK,uk-UA",
                TbtDchInstallerConfig.LanguagesToCodesString());
        }

        [Fact]
        public void GetWixBinariesPath_ReturnsLatestPackageToolsBin()
        {
            var root = _NewTempDir();
            var packages = Directory.CreateDirectory(Path.Combine(root, "packages")).FullName;
            // The packages folder sits beside the build folder, so the lookup is expected to
            // resolve it from the current directory and to throw while no package folder exists.
            _InDirectory(Directory.CreateDirectory(Path.Combine(root, "build")).FullName, () =>
            {
                Assert.Throws<DirectoryNotFoundException>(() => Utilities.GetWixBinariesPath());

                Directory.CreateDirectory(Path.Combine(packages, "WixSharp.wix.bin.3.9.1"));
                Directory.CreateDirectory(Path.Combine(packages, "WixSharp.wix.bin.3.11.2"));
                Directory.CreateDirectory(Path.Combine(packages, "WixSharp.wix.bin.3.14.0"));
                // Ordinal string comparison would rank 3.9.1 highest because '9' sorts after '1',
                // so expecting 3.14.0 shows that the folder suffixes are compared as versions.
                Assert.Equal(Path.Combine(packages, "WixSharp.wix.bin.3.14.0", "tools", "bin"), Utilities.GetWixBinariesPath());
            });
            Directory.Delete(root, true);
        }

        [Fact]
        public void SignFile_PassesQuotedPathsAndCredentialsToSignScript()
        {
            var root = _NewTempDir();
            // Scripts sits beside the folder of the signed file; the expected output names only
            // signer, the first word of this credentials text.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(root, "Scripts")).FullName, "Credentials.txt"), "signer secret");
            var folder = Directory.CreateDirectory(Path.Combine(root, "a b")).FullName;
            var file = Path.Combine(folder, "driver.cat");
            File.WriteAllText(file, "");
            var logger = new ConsoleLogger("TEST");

            var output = _CaptureConsole(() => _InDirectory(folder, () =>
            {
                Utilities.SignFile(file, logger);
                // Assert.Throws matches only the exact type, so a missing file must raise a plain
                // Exception.
                Assert.Throws<Exception>(() => Utilities.SignFile(Path.Combine(folder, "missing.cat"), logger));
            }));
            Directory.Delete(root, true);

            Assert.Contains("would sign " + file + " as user signer", output);
        }

        [Fact]
        public void GetDriverVersionFromInf_ReadsDriverVer()
        {
            var inf = Path.GetTempFileName();
            File.WriteAllText(inf, "[Version]\nClass=System\nDriverVer=05/14/2020,1.41.1054.0\n");
            // The value after the comma in DriverVer is returned, not the date before it.
            Assert.Equal("1.41.1054.0", Utilities.GetDriverVersionFromInf(inf));

            File.WriteAllText(inf, "[Version]\nClass=System\n");
            Assert.Throws<VersionNotFoundException>(() => Utilities.GetDriverVersionFromInf(inf));
            File.Delete(inf);
        }

        private static string _NewTempDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        private static void _InDirectory(string directory, Action action)
        {
            var current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = directory;
            try
            {
                action();
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
        }

        private static string _CaptureConsole(Action action)
        {
            var console = Console.Out;
            var captured = new StringWriter();
            Console.SetOut(captured);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return captured.ToString();
        }
    }
}

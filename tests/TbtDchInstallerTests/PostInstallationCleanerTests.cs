/*
 * Checks the post-installation cleaner at the root of the first logical drive. It creates two
 * folders there, one empty and one holding a file, then runs the cleaner's entry point through
 * reflection. It expects exit code 0, the empty folder removed and the non-empty folder kept, and
 * the finally block removes whatever is left.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace TbtDchInstallerTests
{
    public class PostInstallationCleanerTests
    {
        [Fact]
        public void Main_DeletesOnlyEmptyProgramFilesFoldersAtDriveRoot()
        {
            var drive = Environment.GetLogicalDrives()[0];
            var emptyFolder = Directory.CreateDirectory(Path.Combine(drive, "ProgramFilesFolder")).FullName;
            var fullFolder = Directory.CreateDirectory(Path.Combine(drive, "ProgramFiles64Folder")).FullName;
            File.WriteAllText(Path.Combine(fullFolder, "kept.txt"), "");
            try
            {
                // Invoking with null arguments works only for a parameterless entry point; the
                // boxed return value is then compared with 0.
                var exitCode = Assembly.Load("PostInstallationCleaner").EntryPoint.Invoke(null, null);

                Assert.Equal(0, exitCode);
                Assert.False(Directory.Exists(emptyFolder));
                Assert.True(File.Exists(Path.Combine(fullFolder, "kept.txt")));
            }
            finally
            {
                foreach (var folder in new[] { emptyFolder, fullFolder })
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                }
            }
        }
    }
}

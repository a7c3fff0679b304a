/*
 * Removes leftover empty folders named ProgramFilesFolder and ProgramFiles64Folder from the root
 * of every logical drive, and logs each deletion or failure to the console.
 */
using System;
using System.IO;
using System.Linq;

namespace PostInstallationCleaner
{
    class Program
    {
        /// <summary>
        /// LogName is a const, so it already has its value when this field initializer runs, even
        /// though it is declared below.
        /// </summary>
        private static readonly TbtDchInstallerShared.ILogger _logger = new TbtDchInstallerShared.ConsoleLogger(LogName); 
        private const string LogName = TbtDchInstallerShared.TbtDchInstallerConfig.LogPrefix + "POST-INSTALLATION-CLEANER";

        /// <summary>
        /// Always exits with 0, so a failed deletion shows up only in the log.
        /// </summary>
        static int Main()
        {
            foreach (string logicalDrive in Environment.GetLogicalDrives())
            {
                DeleteFolderIfEmpty(logicalDrive, "ProgramFilesFolder");
                DeleteFolderIfEmpty(logicalDrive, "ProgramFiles64Folder");
            }

            return 0;
        }

        private static void DeleteFolderIfEmpty(string drive, string folderName)
        {
            string progFilesPath = Path.Combine(drive, folderName);

            if (Directory.Exists(progFilesPath))
            {
                var files = Directory.GetFiles(progFilesPath);
                var subDirs = Directory.GetDirectories(progFilesPath);

                // Deletion is tried only when the folder has no files and no subfolders;
                // Directory.Delete without the recursive flag would also refuse a folder that is
                // not empty.
                if (files.Length == 0 && subDirs.Length == 0)
                {
                    try
                    {
                        Directory.Delete(progFilesPath);
                        _logger.Log($"Deleted empty '{folderName}' from {drive}");
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(ex.ToString());
                    }
                }
            }
        }
    }
}

/*
 * Writes prefixed, timestamped log lines to the console. When created with storeToFile, it also
 * keeps every line in memory until Dispose writes them all to one text file in the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TbtDchInstallerShared
{
    public class ConsoleLogger : ILogger, IDisposable
    {
        private readonly string _name;
        /// <summary>
        /// Stays null unless storeToFile is true, which the null-conditional Add in Log relies on.
        /// </summary>
        private readonly List<string> _logBuffer;
        private readonly bool _storeToFile;

        public ConsoleLogger(string name, bool storeToFile = false)
        {
            _name = name;
            _storeToFile = storeToFile;
            if (_storeToFile)
            {
                _logBuffer = new List<string>();
            }
        }

        public void Log(string strMessage,
            [CallerMemberName] string member = "",
            [CallerFilePath] string filepath = "",
            [CallerLineNumber] int line = 0)
        {
            var fileName = _ToShortFileName(filepath);
            var strTxt = $"{_name}: {DateTime.Now:hh:mm:ss.fff} [{member}@{fileName}:{line}] {strMessage}";
            Console.WriteLine(strTxt);
            _logBuffer?.Add(strTxt);
        }

        public void Dispose()
        {
            _FlushToFile();
        }

        /// <summary>
        /// Lines logged after this runs are still buffered but never written, and File.CreateText
        /// replaces any file that has the same name.
        /// </summary>
        private void _FlushToFile()
        {
            if (_storeToFile)
            {
                using (StreamWriter sw = File.CreateText(_GetLogFileName()))
                {
                    foreach (var txt in _logBuffer)
                    {
                        sw.WriteLine(txt);
                    }
                }
            }
        }

        private string _GetLogFileName()
        {
            return $@"{Path.GetTempPath()}\{_name}_log_{DateTime.Now:yyyy_MM_dd_hh_mm_ss}.txt";
        }

        /// <summary>
        /// Keeps the last two backslash-separated segments, so "C:\src\Proj\Program.cs" becomes
        /// "Proj\Program.cs"; a path with two or fewer segments comes back unchanged.
        /// </summary>
        private static string _ToShortFileName(string filepath, int nameTokensCnt = 2)
        {
            var tokens = filepath.Split('\\');
            if (tokens.Count() <= nameTokensCnt)
            {
                return string.Join("\\", tokens);
            }
            return string.Join("\\", tokens.Skip(tokens.Count() - nameTokensCnt));
        }
    }
}

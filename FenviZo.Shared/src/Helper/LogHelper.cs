/*
 * Each call appends one line, "local time with milliseconds [LEVEL] message", to the named file in
 * the Log folder. The three public methods differ only in their level tag.
 */
using System.IO;

namespace FenviZo.Shared.Helper
{
    /// <summary>Appends time-stamped lines to log files in the user's product folder.</summary>
    public static class LogHelper
    {
        /// <summary>
        /// One lock covers every file, so writes from threads of this process never interleave
        /// within a line.
        /// </summary>
        private static readonly object _lock = new object();

        public static string LogDirectory => Path.Combine(ThorlabsProduct.UserDirectory, "Log");

        public static void Error(string fileName, string message)
        {
            Write(fileName, "ERROR", message);
        }

        public static void Warn(string fileName, string message)
        {
            Write(fileName, "WARN", message);
        }

        public static void Info(string fileName, string message)
        {
            Write(fileName, "INFO", message);
        }

        private static void Write(string fileName, string level, string message)
        {
            lock (_lock)
            {
                // Called on every write, so a Log folder removed at run time is created again.
                Directory.CreateDirectory(LogDirectory);
                File.AppendAllText(Path.Combine(LogDirectory, fileName),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}

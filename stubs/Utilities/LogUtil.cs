// Stands in for the maker's logging library (not on any registry): writes each line with its time and level to
// standard output.
using System;

namespace Evritra.VantageService.Utilities.LogUtil
{
    public class Logger
    {
        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        private static void Write(string level, string message)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
        }
    }

    /// <summary>
    /// The smart-charge analysis log; it writes through the same Logger.
    /// </summary>
    public static class SmartLogger
    {
        public class Logger : LogUtil.Logger
        {
        }
    }
}

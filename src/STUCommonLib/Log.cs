/*
 * Appends lines of the form time [level] text to a .txt file, log.txt in the program folder by
 * default. Each getInstance call gives a new Log, and one static lock orders the writes of all of
 * them.
 */
using System;
using System.IO;

namespace STUCommonLib
{
    /// <summary>
    /// 日志: appends lines to a log file beside the program.
    /// </summary>
    public class Log
    {
        private static readonly object locker = new object();
        private string file;

        public static Log getInstance(string dir = null, string name = "log")
        {
            return new Log { file = Path.Combine(dir ?? AppDomain.CurrentDomain.BaseDirectory, name + ".txt") };
        }

        public void write(string text, string level = "")
        {
            lock (locker)
                File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + text + Environment.NewLine);
        }
    }
}

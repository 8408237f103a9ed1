using System;
using System.IO;

namespace Shared_CS_D4.Utils
{
    /// <summary>
    /// The installer's log file, in the user's temp folder, new for each run.
    /// </summary>
    public static class D4Log
    {
        private static StreamWriter writer;

        public static void Init(string logFile)
        {
            // The installer's own folder may not be writable, so the log goes to the temp folder.
            writer = new StreamWriter(Path.Combine(Path.GetTempPath(), logFile), false);
            // Each line is flushed, so a run that ends before Close still leaves its whole log.
            writer.AutoFlush = true;
        }

        public static void Log(string message)
        {
            writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
        }

        public static void Error(string message)
        {
            Log("ERROR: " + message);
        }

        public static void Close()
        {
            writer.Close();
        }
    }
}

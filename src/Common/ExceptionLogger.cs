using System;
using System.IO;

namespace TelreRo.Common
{
    public static class ExceptionLogger
    {
        /// <summary>
        /// Appends the message as one line to the log file.
        /// </summary>
        public static void Log(string message, FileInfo log)
        {
            File.AppendAllText(log.FullName, message + Environment.NewLine);
            log.Refresh();
        }
    }
}

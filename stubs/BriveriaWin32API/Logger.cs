// Replacement for the maker's BriveriaWin32API Logger (not in the project, served by no registry):
// the updater's /Debug file log.
using System;
using System.IO;

namespace BriveriaWin32API
{
    public static class Logger
    {
        private static StreamWriter g_LogWriter;

        private static int g_EnabledMask;

        /// <summary>
        /// Opens (appends to) the log file name.log in the folder dir.
        /// </summary>
        public static void init(string name, string dir)
        {
            close();
            g_LogWriter = new StreamWriter(Path.Combine(dir, name + ".log"), true);
            g_LogWriter.AutoFlush = true;
        }

        public static void enable(int mask)
        {
            g_EnabledMask |= mask;
        }

        public static void disable(int mask)
        {
            g_EnabledMask &= ~mask;
        }

        public static void close()
        {
            if (g_LogWriter != null)
            {
                g_LogWriter.Close();
                g_LogWriter = null;
            }
        }

        /// <summary>
        /// Writes one time-stamped line; nothing without init and enable.
        /// </summary>
        public static void log_info(string message, string tag, string method)
        {
            if ((g_LogWriter != null) && (g_EnabledMask != 0))
            {
                g_LogWriter.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} : {3}", DateTime.Now, tag, method, message);
            }
        }
    }
}

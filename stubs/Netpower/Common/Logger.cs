// Stands in for the maker's developer logger (Netpower.Common.NetpowerDev.Logger): writes each
// line to a daily log file under the app's data folder.
using System;
using System.IO;

namespace Netpower.Common.NetpowerDev
{
    public static class Logger
    {
        /// <summary>Module names the program passes as a tag.</summary>
        public static class EventLogTag
        {
            public const string Debug = "Debug", DesktopArrange = "DesktopArrange", Wallpaper = "Wallpaper";
        }

        private static readonly object sync = new object();

        /// <summary>Off until AppManager.EnabledDevLogs turns it on.</summary>
        public static bool Enabled { get; set; }

        /// <summary>Folder of the log files; AppManager.SetAppConfig points it at the app's data folder.</summary>
        public static string LogFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            AppDomain.CurrentDomain.FriendlyName, "Logs");

        public static void Debug(object message, string module = EventLogTag.Debug) => Write("DEBUG", message, module);
        public static void Info(object message, string module = EventLogTag.Debug) => Write("INFO", message, module);
        public static void Error(object message, string module = EventLogTag.Debug) => Write("ERROR", message, module);

        private static void Write(string level, object message, string module)
        {
            if (!Enabled) return;
            try
            {
                lock (sync)
                {
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(Path.Combine(LogFolder, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{module}] {message}{Environment.NewLine}");
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}

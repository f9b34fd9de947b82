using System;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// 开机自启动：当前用户 Run 键下的一项，启动参数 -AutoStart（App.RunCommand 据此不打开主窗口）。
    /// </summary>
    public static class AutoStartHelper
    {
        private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ValueName = "SuperDesktop";

        /// <summary>
        /// 本程序的自启动命令行
        /// </summary>
        private static string Command => $"\"{Environment.ProcessPath}\" -AutoStart";

        /// <summary>
        /// 检测开机自启动：Run 键下有本程序的项，且指向当前程序
        /// </summary>
        public static Task<bool> IsAutoStartAsync()
        {
            return Task.Run(() =>
            {
                using RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKeyPath, false);
                return key?.GetValue(ValueName) is string value
                    && string.Equals(value, Command, StringComparison.OrdinalIgnoreCase);
            });
        }

        /// <summary>
        /// 设置或取消开机自启动
        /// </summary>
        public static Task SetAutoStartAsync(bool autoStart)
        {
            return Task.Run(() =>
            {
                using RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKeyPath, true);
                if (autoStart)
                    key.SetValue(ValueName, Command, RegistryValueKind.String);
                else
                    key.DeleteValue(ValueName, false);
            });
        }
    }
}

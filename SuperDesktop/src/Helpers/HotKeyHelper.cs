/*
 * Keeps one process-wide hotkey manager and routes every key press from it through the single
 * KeyPressAction delegate. Hotkey settings are stored as JSON in HotKey.json under the roaming
 * AppData SuperDesktop\HotKey folder. SaveHotKey writes that file, and RestoreHotKey returns its
 * raw text for the caller to deserialize.
 */
using GlobalHotKey;
using Netpower.AppBase.Account;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows.Input;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// 快捷键助手
    /// </summary>
    public class HotKeyHelper
    {
        /// <summary>
        /// 存储快捷键根目录
        /// </summary>
        public static string BaseDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SuperDesktop", "HotKey");

        /// <summary>
        /// 快捷键管理器
        /// </summary>
        private static HotKeyManager _hotKeyManager = new HotKeyManager();

        /// <summary>
        /// 快捷键处理事件,每个快捷键不同的事件处理函数需要在此处分配
        /// </summary>
        public static Action<object, KeyPressedEventArgs>? KeyPressAction;

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static HotKeyHelper()
        {
            // The lambda reads KeyPressAction on each press, so a delegate assigned later still
            // receives presses. Presses that arrive while no delegate is set are ignored.
            _hotKeyManager.KeyPressed += (sender, args) =>
            {
                KeyPressAction?.Invoke(sender, args);
            };
        }

        /// <summary>
        /// 注册快捷键
        /// </summary>
        /// <param name="key"></param>
        /// <param name="modifiers"></param>
        public static HotKey RegisterHotKey(Key key, ModifierKeys modifiers)
        {
            // Returns the HotKey built for this combination, which can later be passed to
            // UnregisterHotKey(HotKey).
            return _hotKeyManager.Register(key, modifiers);
        }

        /// <summary>
        /// 注册快捷键
        /// </summary>
        /// <param name="hotKey"></param>
        public static void RegisterHotKey(HotKey hotKey)
        {
            _hotKeyManager.Register(hotKey);
        }

        /// <summary>
        /// 注销快捷键
        /// </summary>
        /// <param name="hotKey"></param>
        public static void UnregisterHotKey(HotKey hotKey)
        {
            _hotKeyManager.Unregister(hotKey);
        }

        /// <summary>
        /// 注销快捷键
        /// </summary>
        /// <param name="key">键值</param>
        /// <param name="modifiers">组合键</param>
        public static void UnregisterHotKey(Key key, ModifierKeys modifiers = ModifierKeys.None)
        {
            // Modifiers default to None, so passing only a key removes the bare-key registration.
            _hotKeyManager.Unregister(key, modifiers);
        }

        /// <summary>
        /// 保存快捷键
        /// </summary>
        public static async void SaveHotKey(object data)
        {
            // Being async void, this cannot be awaited by the caller. Serializing null yields the
            // text null, which is non-empty and is still written.
            string jsonData = JsonConvert.SerializeObject(data);
            if (!string.IsNullOrEmpty(jsonData))
            {
                if (!Directory.Exists(BaseDirectory))
                    Directory.CreateDirectory(BaseDirectory);

                // FileMode.Create truncates any existing file, so each save replaces all previous
                // content.
                string filePath = Path.Combine(BaseDirectory, "HotKey.json");

                // 写入数据
                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                using (var writer = new StreamWriter(stream))
                {
                    await writer.WriteAsync(jsonData);
                }
            }
        }

        /// <summary>
        /// 还原快捷键
        /// </summary>
        public static string? RestoreHotKey()
        {
            string filePath = Path.Combine(BaseDirectory, "HotKey.json");
            // Returns null when nothing has been saved; otherwise it returns the whole file as a
            // string.
            if (!File.Exists(filePath))
                return null;

            // 读取数据
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

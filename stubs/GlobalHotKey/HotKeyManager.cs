// Stand-in for GlobalHotKey's HotKeyManager: registers system-wide hot keys with user32
// RegisterHotKey on a message-only window and raises KeyPressed on WM_HOTKEY.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace GlobalHotKey
{
    public class HotKeyManager
    {
        private const int WM_HOTKEY = 0x0312;
        private readonly Dictionary<int, HotKey> hotKeys = new Dictionary<int, HotKey>();
        private readonly HwndSource source;
        private int lastId;

        public event EventHandler<KeyPressedEventArgs> KeyPressed;

        public HotKeyManager()
        {
            // HWND_MESSAGE (-3) as parent makes a message-only window.
            source = new HwndSource(new HwndSourceParameters { ParentWindow = new IntPtr(-3), WindowStyle = 0 });
            source.AddHook(WndProc);
        }

        public HotKey Register(Key key, ModifierKeys modifiers)
        {
            var hotKey = new HotKey { Key = key, Modifiers = modifiers };
            Register(hotKey);
            return hotKey;
        }

        /// <summary>Throws when the key combination cannot be registered, e.g. when another program holds it.</summary>
        public void Register(HotKey hotKey)
        {
            // ModifierKeys Alt, Control, Shift and Windows have the values of MOD_ALT, MOD_CONTROL, MOD_SHIFT and MOD_WIN.
            if (!RegisterHotKey(source.Handle, ++lastId, (uint)hotKey.Modifiers, (uint)KeyInterop.VirtualKeyFromKey(hotKey.Key)))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            hotKeys[lastId] = hotKey;
        }

        public void Unregister(HotKey hotKey) => Unregister(hotKey.Key, hotKey.Modifiers);

        public void Unregister(Key key, ModifierKeys modifiers)
        {
            foreach (var id in hotKeys.Where(p => p.Value.Key == key && p.Value.Modifiers == modifiers).Select(p => p.Key).ToList())
            {
                UnregisterHotKey(source.Handle, id);
                hotKeys.Remove(id);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY && hotKeys.TryGetValue(wParam.ToInt32(), out var hotKey))
            {
                KeyPressed?.Invoke(this, new KeyPressedEventArgs(hotKey));
                handled = true;
            }
            return IntPtr.Zero;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}

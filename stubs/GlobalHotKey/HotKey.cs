// Stand-in for GlobalHotKey's HotKey and KeyPressedEventArgs: a key with its modifier keys, and
// the hot key that was pressed.
using System;
using System.Windows.Input;

namespace GlobalHotKey
{
    public class HotKey
    {
        public Key Key { get; set; }

        public ModifierKeys Modifiers { get; set; }
    }

    public class KeyPressedEventArgs : EventArgs
    {
        public KeyPressedEventArgs(HotKey hotKey) => HotKey = hotKey;

        public HotKey HotKey { get; }
    }
}

using SuperDesktop.Interop;
using SuperDesktop.Models;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;
using WindowsInput;
using WindowsInput.Native;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// Helpers for building shortcut text and synthesising key presses, either through raw
    /// SendInput or through the WindowsInput simulator.
    /// </summary>
    public class KeyboardHelper
    {
        #region P/Invoke SendInput

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint nInputs, Input[] pInputs, int cbSize);

        private const int INPUT_KEYBOARD = 1;
        private const uint KEYEVENTF_KEYUP = 0x0002;
        #endregion

        #region GetModifierText
        /// <summary>
        /// Builds a prefix in the fixed order Ctrl, Alt, Shift, each followed by " + "; e.g.
        /// Control|Shift gives "Ctrl + Shift + ". None gives an empty string, and the Windows flag
        /// is never shown.
        /// </summary>
        public static string GetModifierText(ModifierKeys modifier)
        {
            string modifierText = string.Empty;
            if ((modifier & ModifierKeys.Control) == ModifierKeys.Control)
                modifierText += "Ctrl + ";
            if ((modifier & ModifierKeys.Alt) == ModifierKeys.Alt)
                modifierText += "Alt + ";
            if ((modifier & ModifierKeys.Shift) == ModifierKeys.Shift)
                modifierText += "Shift + ";
            return modifierText;
        }
        #endregion

        #region SendKeys
        /// <summary>
        /// 发送键盘输入
        /// </summary>
        /// <param name="keyCodes"></param>
        public static void SendKeys(params ushort[] keyCodes)
        {
            // Twice the key count: the first half holds the key-down events and the second half
            // the key-up events, so an empty array sends zero inputs.
            var inputs = new Input[keyCodes.Length * 2];

            // 按下所有键
            for (int i = 0; i < keyCodes.Length; i++)
            {
                inputs[i] = new Input
                {
                    Type = INPUT_KEYBOARD,
                    InputUnion = new InputUnion
                    {
                        KeyboardInput = new KeyboardInput
                        {
                            KeyCode = (ushort)keyCodes[i],
                            Flags = 0
                        }
                    }
                };
            }

            // 释放所有键
            for (int i = 0; i < keyCodes.Length; i++)
            {
                // Releases go in the same order as the presses, so for Ctrl, C the events are Ctrl
                // down, C down, Ctrl up, C up.
                inputs[keyCodes.Length + i] = new Input
                {
                    Type = INPUT_KEYBOARD,
                    InputUnion = new InputUnion
                    {
                        KeyboardInput = new KeyboardInput
                        {
                            KeyCode = (ushort)keyCodes[i],
                            Flags = KEYEVENTF_KEYUP
                        }
                    }
                };
            }

            // All events go in one call so they are injected as one batch; cbSize must be the
            // marshalled size of Input or SendInput rejects the call. The count actually sent is
            // not checked.
            SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(Input)));
        }
        #endregion

        /// <summary>
        /// One shared simulator serves every call to SendKeyboradMessage.
        /// </summary>
        private static readonly InputSimulator simulator = new InputSimulator();
        #region KeyToInput
        /// <summary>
        /// Maps WPF keys to simulator key codes; any key not listed here has no entry, so callers
        /// must check before indexing.
        /// </summary>
        public static readonly Dictionary<Key, VirtualKeyCode> KeyMap = new Dictionary<Key, VirtualKeyCode>
    {
        // 功能键
        { Key.Escape, VirtualKeyCode.ESCAPE },
        { Key.F1, VirtualKeyCode.F1 },
        { Key.F2, VirtualKeyCode.F2 },
        { Key.F3, VirtualKeyCode.F3 },
        { Key.F4, VirtualKeyCode.F4 },
        { Key.F5, VirtualKeyCode.F5 },
        { Key.F6, VirtualKeyCode.F6 },
        { Key.F7, VirtualKeyCode.F7 },
        { Key.F8, VirtualKeyCode.F8 },
        { Key.F9, VirtualKeyCode.F9 },
        { Key.F10, VirtualKeyCode.F10 },
        { Key.F11, VirtualKeyCode.F11 },
        { Key.F12, VirtualKeyCode.F12 },

        // 数字键
        { Key.D1, VirtualKeyCode.VK_1 },
        { Key.D2, VirtualKeyCode.VK_2 },
        { Key.D3, VirtualKeyCode.VK_3 },
        { Key.D4, VirtualKeyCode.VK_4 },
        { Key.D5, VirtualKeyCode.VK_5 },
        { Key.D6, VirtualKeyCode.VK_6 },
        { Key.D7, VirtualKeyCode.VK_7 },
        { Key.D8, VirtualKeyCode.VK_8 },
        { Key.D9, VirtualKeyCode.VK_9 },
        { Key.D0, VirtualKeyCode.VK_0 },

        // 字母键
        { Key.A, VirtualKeyCode.VK_A },
        { Key.B, VirtualKeyCode.VK_B },
        { Key.C, VirtualKeyCode.VK_C },
        { Key.D, VirtualKeyCode.VK_D },
        { Key.E, VirtualKeyCode.VK_E },
        { Key.F, VirtualKeyCode.VK_F },
        { Key.G, VirtualKeyCode.VK_G },
        { Key.H, VirtualKeyCode.VK_H },
        { Key.I, VirtualKeyCode.VK_I },
        { Key.J, VirtualKeyCode.VK_J },
        { Key.K, VirtualKeyCode.VK_K },
        { Key.L, VirtualKeyCode.VK_L },
        { Key.M, VirtualKeyCode.VK_M },
        { Key.N, VirtualKeyCode.VK_N },
        { Key.O, VirtualKeyCode.VK_O },
        { Key.P, VirtualKeyCode.VK_P },
        { Key.Q, VirtualKeyCode.VK_Q },
        { Key.R, VirtualKeyCode.VK_R },
        { Key.S, VirtualKeyCode.VK_S },
        { Key.T, VirtualKeyCode.VK_T },
        { Key.U, VirtualKeyCode.VK_U },
        { Key.V, VirtualKeyCode.VK_V },
        { Key.W, VirtualKeyCode.VK_W },
        { Key.X, VirtualKeyCode.VK_X },
        { Key.Y, VirtualKeyCode.VK_Y },
        { Key.Z, VirtualKeyCode.VK_Z },

        // 控制键
        { Key.Tab, VirtualKeyCode.TAB },
        { Key.Capital, VirtualKeyCode.CAPITAL },
        { Key.LeftShift, VirtualKeyCode.LSHIFT },
        { Key.LeftCtrl, VirtualKeyCode.LCONTROL },
        { Key.LeftAlt, VirtualKeyCode.LMENU }, // Left Alt keycode is 'Menu'
        { Key.Space, VirtualKeyCode.SPACE },
        { Key.RightAlt, VirtualKeyCode.RMENU }, // Right Alt is also 'Menu'
        { Key.RightCtrl, VirtualKeyCode.RCONTROL },
        { Key.RightShift, VirtualKeyCode.RSHIFT },
        { Key.Return, VirtualKeyCode.RETURN },
        { Key.Back, VirtualKeyCode.BACK },
        { Key.Delete, VirtualKeyCode.DELETE },
        { Key.Insert, VirtualKeyCode.INSERT },
        { Key.Home, VirtualKeyCode.HOME },
        { Key.End, VirtualKeyCode.END },
        { Key.Prior, VirtualKeyCode.PRIOR }, // Page Up
        { Key.Next, VirtualKeyCode.NEXT }, // Page Down
        { Key.Up, VirtualKeyCode.UP },
        { Key.Down, VirtualKeyCode.DOWN },
        { Key.Left, VirtualKeyCode.LEFT },
        { Key.Right, VirtualKeyCode.RIGHT },
        { Key.LWin, VirtualKeyCode.LWIN },
        { Key.RWin, VirtualKeyCode.RWIN },

        // 符号键
        { Key.Oem3, VirtualKeyCode.OEM_3 },  // `
        { Key.OemMinus, VirtualKeyCode.OEM_MINUS }, // -
        { Key.OemPlus, VirtualKeyCode.OEM_PLUS }, // =
        { Key.Oem4, VirtualKeyCode.OEM_4 }, // [
        { Key.Oem6, VirtualKeyCode.OEM_6 }, // ]
        { Key.Oem5, VirtualKeyCode.OEM_5 }, // \
        { Key.Oem1, VirtualKeyCode.OEM_1 }, // ;
        { Key.Oem7, VirtualKeyCode.OEM_7 }, // '
        { Key.OemComma, VirtualKeyCode.OEM_COMMA },
        { Key.OemPeriod, VirtualKeyCode.OEM_PERIOD },
        { Key.Oem2, VirtualKeyCode.OEM_2 }, // /

        // 小键盘
        { Key.Decimal, VirtualKeyCode.DECIMAL },
        { Key.NumPad0, VirtualKeyCode.NUMPAD0 },
        { Key.NumPad1, VirtualKeyCode.NUMPAD1 },
        { Key.NumPad2, VirtualKeyCode.NUMPAD2 },
        { Key.NumPad3, VirtualKeyCode.NUMPAD3 },
        { Key.NumPad4, VirtualKeyCode.NUMPAD4 },
        { Key.NumPad5, VirtualKeyCode.NUMPAD5 },
        { Key.NumPad6, VirtualKeyCode.NUMPAD6 },
        { Key.NumPad7, VirtualKeyCode.NUMPAD7 },
        { Key.NumPad8, VirtualKeyCode.NUMPAD8 },
        { Key.NumPad9, VirtualKeyCode.NUMPAD9 },

        // 锁定键
        { Key.Scroll, VirtualKeyCode.SCROLL }, // ScrollLock
        { Key.Pause, VirtualKeyCode.PAUSE },
        { Key.Snapshot, VirtualKeyCode.PRINT }, // PrintScreen
        { Key.Clear, VirtualKeyCode.CLEAR },

        // 多媒体键
        { Key.BrowserBack, VirtualKeyCode.BROWSER_BACK},
        { Key.BrowserFavorites, VirtualKeyCode.BROWSER_FAVORITES},
        { Key.BrowserForward, VirtualKeyCode.BROWSER_FORWARD},
        { Key.BrowserHome, VirtualKeyCode.BROWSER_HOME},
        { Key.BrowserRefresh, VirtualKeyCode.BROWSER_REFRESH},
        { Key.BrowserSearch, VirtualKeyCode.BROWSER_SEARCH},
        { Key.BrowserStop, VirtualKeyCode.BROWSER_STOP},
        { Key.MediaNextTrack, VirtualKeyCode.MEDIA_NEXT_TRACK},
        { Key.MediaPlayPause, VirtualKeyCode.MEDIA_PLAY_PAUSE},
        { Key.MediaPreviousTrack, VirtualKeyCode.MEDIA_PREV_TRACK},
        { Key.MediaStop, VirtualKeyCode.MEDIA_STOP},
        { Key.VolumeDown, VirtualKeyCode.VOLUME_DOWN},
        { Key.VolumeMute, VirtualKeyCode.VOLUME_MUTE},
        { Key.VolumeUp, VirtualKeyCode.VOLUME_UP},
    };
        /// <summary>
        /// Goes through WPF's own key-to-virtual-key conversion, so it covers keys missing from
        /// KeyMap; the int result is narrowed to ushort.
        /// </summary>
        public static ushort GetVirtualKeyCodeFromKey(Key key)
        {
            return (ushort)KeyInterop.VirtualKeyFromKey(key);
        }
        /// <summary>
        /// Presses every key in list order, then releases them in the same order, so modifiers
        /// listed first stay held for the keys after them.
        /// </summary>
        public static void SendKeyboradMessage(List<VirtualKeyCode> KeyCode)
        {
            foreach (var keyCode in KeyCode)
            {
                simulator.Keyboard.KeyDown(keyCode);
            }
            foreach (var keyCode in KeyCode)
            {
                simulator.Keyboard.KeyUp(keyCode);
            }

        }

        #endregion
    }
}

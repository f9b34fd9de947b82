// Stand-in for InputSimulator's InputSimulator and keyboard simulator (WindowsInput): presses and
// releases keys through user32 SendInput.
using System;
using System.Runtime.InteropServices;
using WindowsInput.Native;

namespace WindowsInput
{
    public class InputSimulator
    {
        public KeyboardSimulator Keyboard { get; } = new KeyboardSimulator();
    }

    public class KeyboardSimulator
    {
        private const uint INPUT_KEYBOARD = 1;
        private const uint KEYEVENTF_KEYUP = 0x0002;

        public void KeyDown(VirtualKeyCode keyCode) => Send(keyCode, 0);

        public void KeyUp(VirtualKeyCode keyCode) => Send(keyCode, KEYEVENTF_KEYUP);

        private static void Send(VirtualKeyCode keyCode, uint flags)
        {
            var inputs = new[] { new INPUT { type = INPUT_KEYBOARD, ki = new KEYBDINPUT { wVk = (ushort)keyCode, dwFlags = flags } } };
            SendInput(1, inputs, Marshal.SizeOf<INPUT>());
        }

#pragma warning disable CS0649 // native structures: unset fields stay zero
        private struct KEYBDINPUT
        {
            public ushort wVk;
            public ushort wScan;
            public uint dwFlags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        private struct INPUT
        {
            public uint type;
            public KEYBDINPUT ki;
            // Pads the union to the size of MOUSEINPUT, its largest member.
            public long padding;
        }
#pragma warning restore CS0649

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);
    }
}

using System;
using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// One event for SendInput (INPUT), in native field order; KeyboardHelper sends keyboard
    /// events only.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Input
    {
        public uint Type;
        public InputUnion InputUnion;
    }

    /// <summary>
    /// The union inside INPUT. The mouse member is the largest and only sets its size, so that
    /// Marshal.SizeOf(Input) equals the native sizeof(INPUT) that SendInput checks.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct InputUnion
    {
        [FieldOffset(0)]
        private MouseInput mouseInput;
        [FieldOffset(0)]
        public KeyboardInput KeyboardInput;
    }

    /// <summary>
    /// Keyboard event (KEYBDINPUT): KeyCode is the virtual-key code, Flags takes KEYEVENTF_*.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KeyboardInput
    {
        public ushort KeyCode;
        public ushort Scan;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }

    /// <summary>
    /// Mouse event (MOUSEINPUT), declared for the union's size only.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MouseInput
    {
        public int Dx;
        public int Dy;
        public uint MouseData;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }
}

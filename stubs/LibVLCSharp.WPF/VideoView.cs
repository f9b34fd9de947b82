// Stand-in for LibVLCSharp.WPF's VideoView: hosts a native child window and hands its handle to
// the MediaPlayer, which draws the video into it.
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using LibVLCSharp.Shared;

namespace LibVLCSharp.WPF
{
    public class VideoView : HwndHost
    {
        private const int WS_CHILD = 0x40000000, WS_VISIBLE = 0x10000000;
        private MediaPlayer mediaPlayer;

        public MediaPlayer MediaPlayer
        {
            get => mediaPlayer;
            set
            {
                mediaPlayer = value;
                if (value != null && Handle != IntPtr.Zero)
                    value.Hwnd = Handle;
            }
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            var hwnd = CreateWindowEx(0, "static", "", WS_CHILD | WS_VISIBLE, 0, 0, 0, 0, hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (mediaPlayer != null)
                mediaPlayer.Hwnd = hwnd;
            return new HandleRef(this, hwnd);
        }

        protected override void DestroyWindowCore(HandleRef hwnd) => DestroyWindow(hwnd.Handle);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hwnd);
    }
}

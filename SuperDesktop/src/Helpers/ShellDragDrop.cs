using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SuperDesktop.Interop;
using ComIDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;
using Point = System.Windows.Point;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// Drag and drop with the shell's drag images: the source side sets a bitmap on the data
    /// object (IDragSourceHelper) before DoDragDrop, and the target side forwards its drag events
    /// to the shell (IDropTargetHelper) so the image and the drop tip follow the cursor. Positions
    /// are WPF units relative to the target, turned into screen pixels with dpiScale.
    /// </summary>
    public static class ShellDragDrop
    {
        private static readonly Guid CLSID_DragDropHelper = new Guid("4657278A-411B-11D2-839A-00C04FD918D0");
        private const uint CLR_NONE = 0xFFFFFFFF;

        [ComImport]
        [Guid("DE5BF786-477A-11D2-839D-00C04FD918D0")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDragSourceHelper
        {
            void InitializeFromBitmap([In] ref SHDRAGIMAGE pshdi, ComIDataObject pDataObject);
        }

        [ComImport]
        [Guid("4657278B-411B-11D2-839A-00C04FD918D0")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDropTargetHelper
        {
            void DragEnter(IntPtr hwndTarget, ComIDataObject pDataObject, [In] ref POINT ppt, int dwEffect);

            void DragLeave();

            void DragOver([In] ref POINT ppt, int dwEffect);

            void Drop(ComIDataObject pDataObject, [In] ref POINT ppt, int dwEffect);
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateBitmap(int nWidth, int nHeight, uint nPlanes, uint nBitCount, byte[] lpBits);

        private static IDropTargetHelper dropTargetHelper;

        private static object CreateHelper() => Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_DragDropHelper));

        private static IDropTargetHelper DropTargetHelper => dropTargetHelper ??= (IDropTargetHelper)CreateHelper();

        /// <summary>
        /// Runs the drag. With a drag image the shell shows it under the cursor; the data object
        /// then owns the bitmap.
        /// </summary>
        public static DragDropEffects DoDragDrop(DependencyObject dropSource, DataObject dataObject,
            DragDropEffects allowedEffects, SHDRAGIMAGE? dragImage)
        {
            if (dragImage.HasValue)
            {
                try
                {
                    var image = dragImage.Value;
                    ((IDragSourceHelper)CreateHelper()).InitializeFromBitmap(ref image, dataObject);
                }
                catch (Exception)
                {
                    // ignored: the drag goes on without an image
                }
            }
            return DragDrop.DoDragDrop(dropSource, dataObject, allowedEffects);
        }

        public static void DragEnter(Visual target, DragEventArgs e, double dpiScale)
        {
            if (e.Data is not ComIDataObject data || !TryGetScreenPoint(target, e, dpiScale, out var hwnd, out var pt)) return;
            Try(() => DropTargetHelper.DragEnter(hwnd, data, ref pt, (int)e.Effects));
        }

        public static void DragOver(Visual target, DragEventArgs e, double dpiScale)
        {
            if (!TryGetScreenPoint(target, e, dpiScale, out _, out var pt)) return;
            Try(() => DropTargetHelper.DragOver(ref pt, (int)e.Effects));
        }

        public static void DragLeave(Visual target, DragEventArgs e)
        {
            Try(() => DropTargetHelper.DragLeave());
        }

        public static void Drop(Visual target, DragEventArgs e, double dpiScale)
        {
            if (e.Data is not ComIDataObject data || !TryGetScreenPoint(target, e, dpiScale, out _, out var pt)) return;
            Try(() => DropTargetHelper.Drop(data, ref pt, (int)e.Effects));
        }

        /// <summary>
        /// Renders the part of target inside rect (WPF units) into a drag image. pMouse is the
        /// cursor relative to target; the image keeps it at the same place relative to the part.
        /// </summary>
        public static SHDRAGIMAGE CreateDragImage(FrameworkElement target, Rect rect, Point pMouse, double dpiScale)
        {
            int fullWidth = Math.Max(1, (int)Math.Ceiling(target.ActualWidth * dpiScale));
            int fullHeight = Math.Max(1, (int)Math.Ceiling(target.ActualHeight * dpiScale));
            var render = new RenderTargetBitmap(fullWidth, fullHeight, 96 * dpiScale, 96 * dpiScale, PixelFormats.Pbgra32);
            render.Render(target);

            int x = Math.Clamp((int)(rect.X * dpiScale), 0, fullWidth - 1);
            int y = Math.Clamp((int)(rect.Y * dpiScale), 0, fullHeight - 1);
            int width = Math.Clamp((int)Math.Ceiling(rect.Width * dpiScale), 1, fullWidth - x);
            int height = Math.Clamp((int)Math.Ceiling(rect.Height * dpiScale), 1, fullHeight - y);
            var pixels = new byte[width * height * 4];
            new CroppedBitmap(render, new Int32Rect(x, y, width, height)).CopyPixels(pixels, width * 4, 0);

            return new SHDRAGIMAGE
            {
                sizeDragImage = new SIZE(width, height),
                ptOffset = new POINT { X = (int)(pMouse.X * dpiScale) - x, Y = (int)(pMouse.Y * dpiScale) - y },
                hbmpDragImage = CreateBitmap(width, height, 1, 32, pixels),
                crColorKey = CLR_NONE,
            };
        }

        /// <summary>
        /// The cursor in screen pixels: its position in the window's root, scaled by dpiScale and
        /// moved by the client-area origin.
        /// </summary>
        private static bool TryGetScreenPoint(Visual target, DragEventArgs e, double dpiScale, out IntPtr hwnd, out POINT pt)
        {
            pt = default;
            hwnd = IntPtr.Zero;
            if (PresentationSource.FromVisual(target) is not HwndSource source || source.RootVisual is not IInputElement root)
                return false;
            hwnd = source.Handle;
            var p = e.GetPosition(root);
            pt = new POINT { X = (int)(p.X * dpiScale), Y = (int)(p.Y * dpiScale) };
            return ClientToScreen(hwnd, ref pt);
        }

        private static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
                // ignored: the drop works without the shell's image
            }
        }
    }
}

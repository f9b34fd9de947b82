using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;
using static Windows.Win32.PInvoke;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32
{
    public static partial class Api
    {
        public static unsafe BOOL SetMenuInfo(SafeHandle param0, in MENUINFO param1)
        {
            bool h0 = false;
            try
            {
                fixed (MENUINFO* pparam1 = &param1)
                {
                    HMENU __param0;
                    if (param0 is not null)
                    {
                        param0.DangerousAddRef(ref h0);
                        __param0 = (HMENU)param0.DangerousGetHandle();
                    }
                    else
                    {
                        throw new ArgumentNullException("param0");
                    }

                    return SetMenuInfo(__param0, pparam1);
                }
            }
            finally
            {
                if (h0)
                {
                    param0.DangerousRelease();
                }
            }
        }

        public static unsafe BOOL InsertMenuItem(SafeHandle hmenu, uint item, BOOL fByPosition, in MENUITEMINFOW lpmi)
        {
            bool h0 = false;
            try
            {
                fixed (MENUITEMINFOW* plpmi = &lpmi)
                {
                    HMENU __hmenu;
                    if (hmenu is not null)
                    {
                        hmenu.DangerousAddRef(ref h0);
                        __hmenu = (HMENU)hmenu.DangerousGetHandle();
                    }
                    else
                    {
                        throw new ArgumentNullException("hmenu");
                    }

                    return InsertMenuItem(__hmenu, item, fByPosition, plpmi);
                }
            }
            finally
            {
                if (h0)
                {
                    hmenu.DangerousRelease();
                }
            }
        }

        public static unsafe BOOL GetMenuItemInfo(SafeHandle hmenu, uint item, BOOL fByPosition, ref MENUITEMINFOW lpmii)
        {
            bool h0 = false;
            try
            {
                fixed (MENUITEMINFOW* plpmii = &lpmii)
                {
                    HMENU __hmenu;
                    if (hmenu is not null)
                    {
                        hmenu.DangerousAddRef(ref h0);
                        __hmenu = (HMENU)hmenu.DangerousGetHandle();
                    }
                    else
                    {
                        throw new ArgumentNullException("hmenu");
                    }

                    return GetMenuItemInfo(__hmenu, item, fByPosition, plpmii);
                }
            }
            finally
            {
                if (h0)
                {
                    hmenu.DangerousRelease();
                }
            }
        }

        public static unsafe BOOL SetMenuItemInfo(SafeHandle hmenu, uint item, BOOL fByPositon, in MENUITEMINFOW lpmii)
        {
            bool h0 = false;
            try
            {
                fixed (MENUITEMINFOW* plpmii = &lpmii)
                {
                    HMENU __hmenu;
                    if (hmenu is not null)
                    {
                        hmenu.DangerousAddRef(ref h0);
                        __hmenu = (HMENU)hmenu.DangerousGetHandle();
                    }
                    else
                    {
                        throw new ArgumentNullException("hmenu");
                    }

                    return SetMenuItemInfo(__hmenu, item, fByPositon, plpmii);
                }
            }
            finally
            {
                if (h0)
                {
                    hmenu.DangerousRelease();
                }
            }
        }

        public static uint GetMenuDefaultItem(SafeHandle hMenu, uint fByPos, GET_MENU_DEFAULT_ITEM_FLAGS gmdiFlags)
        {
            bool h0 = false;
            try
            {
                HMENU __hMenu;
                if (hMenu is not null)
                {
                    hMenu.DangerousAddRef(ref h0);
                    __hMenu = (HMENU)hMenu.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException("hMenu");
                }

                return GetMenuDefaultItem(__hMenu, fByPos, gmdiFlags);
            }
            finally
            {
                if (h0)
                {
                    hMenu.DangerousRelease();
                }
            }
        }

        public static BOOL SetMenuDefaultItem(SafeHandle hMenu, uint uItem, uint fByPos)
        {
            bool h0 = false;
            try
            {
                HMENU __hMenu;
                if (hMenu is not null)
                {
                    hMenu.DangerousAddRef(ref h0);
                    __hMenu = (HMENU)hMenu.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException("hMenu");
                }

                return SetMenuDefaultItem(__hMenu, uItem, fByPos);
            }
            finally
            {
                if (h0)
                {
                    hMenu.DangerousRelease();
                }
            }
        }

        public static unsafe BOOL GetMenuItemRect(HWND hWnd, SafeHandle hMenu, uint uItem, out RECT lprcItem)
        {
            bool h1 = false;
            try
            {
                fixed (RECT* plprcItem = &lprcItem)
                {
                    HMENU __hMenu;
                    if (hMenu is not null)
                    {
                        hMenu.DangerousAddRef(ref h1);
                        __hMenu = (HMENU)hMenu.DangerousGetHandle();
                    }
                    else
                    {
                        throw new ArgumentNullException("hMenu");
                    }

                    return GetMenuItemRect(hWnd, __hMenu, uItem, plprcItem);
                }
            }
            finally
            {
                if (h1)
                {
                    hMenu.DangerousRelease();
                }
            }
        }

        public static int MenuItemFromPoint(HWND hWnd, SafeHandle hMenu, Point ptScreen)
        {
            bool h1 = false;
            try
            {
                HMENU __hMenu;
                if (hMenu is not null)
                {
                    hMenu.DangerousAddRef(ref h1);
                    __hMenu = (HMENU)hMenu.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException("hMenu");
                }

                return MenuItemFromPoint(hWnd, __hMenu, ptScreen);
            }
            finally
            {
                if (h1)
                {
                    hMenu.DangerousRelease();
                }
            }
        }

        public static uint DragObject(HWND hwndParent, HWND hwndFrom, uint fmt, UIntPtr data, SafeHandle hcur)
        {
            bool h4 = false;
            try
            {
                HCURSOR __hcur = default;
                if (hcur is not null)
                {
                    hcur.DangerousAddRef(ref h4);
                    __hcur = (HCURSOR)hcur.DangerousGetHandle();
                }
                else
                {
                    __hcur = (HCURSOR)new IntPtr(0L);
                }

                return DragObject(hwndParent, hwndFrom, fmt, data, __hcur);
            }
            finally
            {
                if (h4)
                {
                    hcur.DangerousRelease();
                }
            }
        }

        public static BOOL DrawIcon(HDC hDC, int X, int Y, SafeHandle hIcon)
        {
            bool h3 = false;
            try
            {
                HICON __hIcon;
                if (hIcon is not null)
                {
                    hIcon.DangerousAddRef(ref h3);
                    __hIcon = (HICON)hIcon.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException("hIcon");
                }

                return DrawIcon(hDC, X, Y, __hIcon);
            }
            finally
            {
                if (h3)
                {
                    hIcon.DangerousRelease();
                }
            }
        }

        public static unsafe BOOL GetScrollRange(HWND hWnd, SCROLLBAR_CONSTANTS nBar, out int lpMinPos, out int lpMaxPos)
        {
            fixed (int* plpMaxPos = &lpMaxPos)
            {
                fixed (int* plpMinPos = &lpMinPos)
                {
                    return GetScrollRange(hWnd, nBar, plpMinPos, plpMaxPos);
                }
            }
        }

        public static unsafe BOOL SetProp(HWND hWnd, [MarshalAs(UnmanagedType.LPWStr)] string lpString, SafeHandle? hData)
        {
            bool h1 = false;
            try
            {
                fixed (char* plpString = lpString)
                {
                    HANDLE __hData = default;
                    if (hData is not null)
                    {
                        hData.DangerousAddRef(ref h1);
                        __hData = (HANDLE)hData.DangerousGetHandle();
                    }
                    else
                    {
                        __hData = (HANDLE)new IntPtr(0L);
                    }

                    return SetProp(hWnd, plpString, __hData);
                }
            }
            finally
            {
                if (h1)
                {
                    hData.DangerousRelease();
                }
            }
        }

        public static unsafe SafeFileHandle GetProp(HWND hWnd, [MarshalAs(UnmanagedType.LPWStr)] string lpString)
        {
            fixed (char* plpString = lpString)
            {
                return new SafeFileHandle((IntPtr)GetProp(hWnd, plpString), false);
            }
        }

        public static unsafe SafeFileHandle RemoveProp(HWND hWnd, [MarshalAs(UnmanagedType.LPWStr)] string lpString)
        {
            fixed (char* plpString = lpString)
            {
                return new SafeFileHandle((IntPtr)RemoveProp(hWnd, plpString), true);
            }
        }

        public static unsafe BOOL SetWindowText(HWND hWnd, [MarshalAs(UnmanagedType.LPWStr)] string lpString)
        {
            fixed (char* plpString = lpString)
            {
                return SetWindowText(hWnd, plpString);
            }
        }

        public static unsafe BOOL GetClientRect(HWND hWnd, out RECT lpRect)
        {
            fixed (RECT* plpRect = &lpRect)
            {
                return GetClientRect(hWnd, plpRect);
            }
        }

        public static unsafe BOOL GetWindowRect(HWND hWnd, out RECT lpRect)
        {
            fixed (RECT* plpRect = &lpRect)
            {
                return GetWindowRect(hWnd, plpRect);
            }
        }

        public static unsafe BOOL AdjustWindowRect(ref RECT lpRect, WINDOW_STYLE dwStyle, BOOL bMenu)
        {
            fixed (RECT* plpRect = &lpRect)
            {
                return AdjustWindowRect(plpRect, dwStyle, bMenu);
            }
        }

        public static unsafe BOOL AdjustWindowRectEx(ref RECT lpRect, WINDOW_STYLE dwStyle, BOOL bMenu, WINDOW_EX_STYLE dwExStyle)
        {
            fixed (RECT* plpRect = &lpRect)
            {
                return AdjustWindowRectEx(plpRect, dwStyle, bMenu, dwExStyle);
            }
        }

        public static unsafe MESSAGEBOX_RESULT MessageBox(HWND hWnd, [MarshalAs(UnmanagedType.LPWStr)] string lpText, [MarshalAs(UnmanagedType.LPWStr)] string lpCaption, MESSAGEBOX_STYLE uType)
        {
            fixed (char* plpText = lpText)
            {
                fixed (char* plpCaption = lpCaption)
                {
                    return MessageBox(hWnd, plpText, plpCaption, uType);
                }
            }
        }

        public static unsafe MESSAGEBOX_RESULT MessageBoxEx(HWND hWnd, [MarshalAs(UnmanagedType.LPWStr)] string lpText, [MarshalAs(UnmanagedType.LPWStr)] string lpCaption, MESSAGEBOX_STYLE uType, ushort wLanguageId)
        {
            fixed (char* plpText = lpText)
            {
                fixed (char* plpCaption = lpCaption)
                {
                    return MessageBoxEx(hWnd, plpText, plpCaption, uType, wLanguageId);
                }
            }
        }

        public static DestroyCursorSafeHandle SetCursor(SafeHandle hCursor)
        {
            bool h0 = false;
            try
            {
                HCURSOR __hCursor = default;
                if (hCursor is not null)
                {
                    hCursor.DangerousAddRef(ref h0);
                    __hCursor = (HCURSOR)hCursor.DangerousGetHandle();
                }
                else
                {
                    __hCursor = (HCURSOR)new IntPtr(0L);
                }

                return new DestroyCursorSafeHandle((IntPtr)SetCursor(__hCursor), false);
            }
            finally
            {
                if (h0)
                {
                    hCursor.DangerousRelease();
                }
            }
        }

        public static unsafe BOOL GetCursorPos(out Point lpPoint)
        {
            fixed (Point* plpPoint = &lpPoint)
            {
                return GetCursorPos(plpPoint);
            }
        }

        public static unsafe BOOL GetPhysicalCursorPos(out Point lpPoint)
        {
            fixed (Point* plpPoint = &lpPoint)
            {
                return GetPhysicalCursorPos(plpPoint);
            }
        }

        public static unsafe BOOL GetClipCursor(out RECT lpRect)
        {
            fixed (RECT* plpRect = &lpRect)
            {
                return GetClipCursor(plpRect);
            }
        }

        public static DestroyCursorSafeHandle GetCursor_SafeHandle()
        {
            return new DestroyCursorSafeHandle((IntPtr)GetCursor(), false);
        }

        public static BOOL CreateCaret(HWND hWnd, SafeHandle hBitmap, int nWidth, int nHeight)
        {
            bool h1 = false;
            try
            {
                HBITMAP __hBitmap = default;
                if (hBitmap is not null)
                {
                    hBitmap.DangerousAddRef(ref h1);
                    __hBitmap = (HBITMAP)hBitmap.DangerousGetHandle();
                }
                else
                {
                    __hBitmap = (HBITMAP)new IntPtr(0L);
                }

                return CreateCaret(hWnd, __hBitmap, nWidth, nHeight);
            }
            finally
            {
                if (h1)
                {
                    hBitmap.DangerousRelease();
                }
            }
        }

        public static unsafe BOOL GetCaretPos(out Point lpPoint)
        {
            fixed (Point* plpPoint = &lpPoint)
            {
                return GetCaretPos(plpPoint);
            }
        }

        public static unsafe BOOL LogicalToPhysicalPoint(HWND hWnd, ref Point lpPoint)
        {
            fixed (Point* plpPoint = &lpPoint)
            {
                return LogicalToPhysicalPoint(hWnd, plpPoint);
            }
        }

        public static unsafe BOOL PhysicalToLogicalPoint(HWND hWnd, ref Point lpPoint)
        {
            fixed (Point* plpPoint = &lpPoint)
            {
                return PhysicalToLogicalPoint(hWnd, plpPoint);
            }
        }

        public static unsafe BOOL GetProcessDefaultLayout(out uint pdwDefaultLayout)
        {
            fixed (uint* ppdwDefaultLayout = &pdwDefaultLayout)
            {
                return GetProcessDefaultLayout(ppdwDefaultLayout);
            }
        }

        public static unsafe HWND FindWindow([MarshalAs(UnmanagedType.LPWStr)] string? lpClassName, [MarshalAs(UnmanagedType.LPWStr)] string? lpWindowName)
        {
            fixed (char* plpWindowName = lpWindowName)
            {
                fixed (char* plpClassName = lpClassName)
                {
                    return FindWindow(plpClassName, plpWindowName);
                }
            }
        }

        public static unsafe HWND FindWindowEx(HWND hWndParent, HWND hWndChildAfter, [MarshalAs(UnmanagedType.LPWStr)] string? lpszClass, [MarshalAs(UnmanagedType.LPWStr)] string? lpszWindow)
        {
            fixed (char* plpszWindow = lpszWindow)
            {
                fixed (char* plpszClass = lpszClass)
                {
                    return FindWindowEx(hWndParent, hWndChildAfter, plpszClass, plpszWindow);
                }
            }
        }

        public static UnhookWindowsHookExSafeHandle SetWindowsHook_SafeHandle(int nFilterType, HOOKPROC pfnFilterProc)
        {
            return new UnhookWindowsHookExSafeHandle((IntPtr)SetWindowsHook(nFilterType, pfnFilterProc), true);
        }

        public static UnhookWindowsHookExSafeHandle SetWindowsHookEx(WINDOWS_HOOK_ID idHook, HOOKPROC lpfn, SafeHandle? hmod, uint dwThreadId)
        {
            bool h2 = false;
            try
            {
                HINSTANCE __hmod = default;
                if (hmod is not null)
                {
                    hmod.DangerousAddRef(ref h2);
                    __hmod = (HINSTANCE)hmod.DangerousGetHandle();
                }
                else
                {
                    __hmod = (HINSTANCE)new IntPtr(0L);
                }

                return new UnhookWindowsHookExSafeHandle((IntPtr)SetWindowsHookEx(idHook, lpfn, __hmod, dwThreadId), true);
            }
            finally
            {
                if (h2)
                {
                    hmod.DangerousRelease();
                }
            }
        }

        public static LRESULT CallNextHookEx(SafeHandle? hhk, int nCode, WPARAM wParam, LPARAM lParam)
        {
            bool h0 = false;
            try
            {
                HHOOK __hhk = default;
                if (hhk is not null)
                {
                    hhk.DangerousAddRef(ref h0);
                    __hhk = (HHOOK)hhk.DangerousGetHandle();
                }
                else
                {
                    __hhk = (HHOOK)new IntPtr(0L);
                }

                return CallNextHookEx(__hhk, nCode, wParam, lParam);
            }
            finally
            {
                if (h0)
                {
                    hhk.DangerousRelease();
                }
            }
        }

        public static BOOL CheckMenuRadioItem(SafeHandle hmenu, uint first, uint last, uint check, uint flags)
        {
            bool h0 = false;
            try
            {
                HMENU __hmenu;
                if (hmenu is not null)
                {
                    hmenu.DangerousAddRef(ref h0);
                    __hmenu = (HMENU)hmenu.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException("hmenu");
                }

                return CheckMenuRadioItem(__hmenu, first, last, check, flags);
            }
            finally
            {
                if (h0)
                {
                    hmenu.DangerousRelease();
                }
            }
        }

        public static unsafe DestroyCursorSafeHandle LoadCursor(SafeHandle? hInstance, [MarshalAs(UnmanagedType.LPWStr)] string lpCursorName)
        {
            bool h1 = false;
            try
            {
                fixed (char* plpCursorName = lpCursorName)
                {
                    HINSTANCE __hInstance = default;
                    if (hInstance is not null)
                    {
                        hInstance.DangerousAddRef(ref h1);
                        __hInstance = (HINSTANCE)hInstance.DangerousGetHandle();
                    }
                    else
                    {
                        __hInstance = (HINSTANCE)new IntPtr(0L);
                    }

                    return new DestroyCursorSafeHandle((IntPtr)LoadCursor(__hInstance, plpCursorName), false);
                }
            }
            finally
            {
                if (h1)
                {
                    hInstance.DangerousRelease();
                }
            }
        }

        public static unsafe DestroyCursorSafeHandle LoadCursorFromFile([MarshalAs(UnmanagedType.LPWStr)] string lpFileName)
        {
            fixed (char* plpFileName = lpFileName)
            {
                return new DestroyCursorSafeHandle((IntPtr)LoadCursorFromFile(plpFileName), true);
            }
        }

        public static unsafe DestroyCursorSafeHandle CreateCursor(SafeHandle? hInst, int xHotSpot, int yHotSpot, int nWidth, int nHeight, void* pvANDPlane, void* pvXORPlane)
        {
            bool h1 = false;
            try
            {
                HINSTANCE __hInst = default;
                if (hInst is not null)
                {
                    hInst.DangerousAddRef(ref h1);
                    __hInst = (HINSTANCE)hInst.DangerousGetHandle();
                }
                else
                {
                    __hInst = (HINSTANCE)new IntPtr(0L);
                }

                return new DestroyCursorSafeHandle((IntPtr)CreateCursor(__hInst, xHotSpot, yHotSpot, nWidth, nHeight, pvANDPlane, pvXORPlane), true);
            }
            finally
            {
                if (h1)
                {
                    hInst.DangerousRelease();
                }
            }
        }

        public static BOOL SetSystemCursor(SafeHandle hcur, SYSTEM_CURSOR_ID id)
        {
            bool h0 = false;
            try
            {
                HCURSOR __hcur;
                if (hcur is not null)
                {
                    hcur.DangerousAddRef(ref h0);
                    __hcur = (HCURSOR)hcur.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException("hcur");
                }

                return SetSystemCursor(__hcur, id);
            }
            finally
            {
                if (h0)
                {
                    hcur.DangerousRelease();
                }
            }
        }

        public static unsafe DestroyIconSafeHandle LoadIcon(SafeHandle? hInstance, [MarshalAs(UnmanagedType.LPWStr)] string lpIconName)
        {
            bool h1 = false;
            try
            {
                fixed (char* plpIconName = lpIconName)
                {
                    HINSTANCE __hInstance = default;
                    if (hInstance is not null)
                    {
                        hInstance.DangerousAddRef(ref h1);
                        __hInstance = (HINSTANCE)hInstance.DangerousGetHandle();
                    }
                    else
                    {
                        __hInstance = (HINSTANCE)new IntPtr(0L);
                    }

                    return new DestroyIconSafeHandle((IntPtr)LoadIcon(__hInstance, plpIconName), false);
                }
            }
            finally
            {
                if (h1)
                {
                    hInstance.DangerousRelease();
                }
            }
        }

        public static unsafe uint PrivateExtractIcons([MarshalAs(UnmanagedType.LPWStr)] string szFileName, int nIconIndex, int cxIcon, int cyIcon, out DestroyIconSafeHandle phicon, uint* piconid, uint nIcons, uint flags)
        {
            fixed (char* pszFileName = szFileName)
            {
                HICON __phicon;
                uint __retVal = PrivateExtractIcons(pszFileName, nIconIndex, cxIcon, cyIcon, &__phicon, piconid, nIcons, flags);
                phicon = new DestroyIconSafeHandle((IntPtr)__phicon, true);
                return __retVal;
            }
        }

        public static unsafe DestroyIconSafeHandle CreateIcon(SafeHandle? hInstance, int nWidth, int nHeight, byte cPlanes, byte cBitsPixel, byte* lpbANDbits, byte* lpbXORbits)
        {
            bool h1 = false;
            try
            {
                HINSTANCE __hInstance = default;
                if (hInstance is not null)
                {
                    hInstance.DangerousAddRef(ref h1);
                    __hInstance = (HINSTANCE)hInstance.DangerousGetHandle();
                }
                else
                {
                    __hInstance = (HINSTANCE)new IntPtr(0L);
                }

                return new DestroyIconSafeHandle((IntPtr)CreateIcon(__hInstance, nWidth, nHeight, cPlanes, cBitsPixel, lpbANDbits, lpbXORbits), true);
            }
            finally
            {
                if (h1)
                {
                    hInstance.DangerousRelease();
                }
            }
        }

        public static unsafe int LookupIconIdFromDirectory(in byte presbits, BOOL fIcon)
        {
            fixed (byte* ppresbits = &presbits)
            {
                return LookupIconIdFromDirectory(ppresbits, fIcon);
            }
        }

        public static unsafe int LookupIconIdFromDirectoryEx(in byte presbits, BOOL fIcon, int cxDesired, int cyDesired, IMAGE_FLAGS Flags)
        {
            fixed (byte* ppresbits = &presbits)
            {
                return LookupIconIdFromDirectoryEx(ppresbits, fIcon, cxDesired, cyDesired, Flags);
            }
        }

        public static unsafe DestroyIconSafeHandle CreateIconFromResource(Span<byte> presbits, BOOL fIcon, uint dwVer)
        {
            fixed (byte* ppresbits = presbits)
            {
                return new DestroyIconSafeHandle((IntPtr)CreateIconFromResource(ppresbits, (uint)presbits.Length, fIcon, dwVer), true);
            }
        }

        public static unsafe DestroyIconSafeHandle CreateIconFromResourceEx(Span<byte> presbits, BOOL fIcon, uint dwVer, int cxDesired, int cyDesired, IMAGE_FLAGS Flags)
        {
            fixed (byte* ppresbits = presbits)
            {
                return new DestroyIconSafeHandle((IntPtr)CreateIconFromResourceEx(ppresbits, (uint)presbits.Length, fIcon, dwVer, cxDesired, cyDesired, Flags), true);
            }
        }

        public static unsafe SafeFileHandle LoadImage(SafeHandle? hInst, [MarshalAs(UnmanagedType.LPWStr)] string name, GDI_IMAGE_TYPE type, int cx, int cy, IMAGE_FLAGS fuLoad)
        {
            bool h1 = false;
            try
            {
                fixed (char* pname = name)
                {
                    HINSTANCE __hInst = default;
                    if (hInst is not null)
                    {
                        hInst.DangerousAddRef(ref h1);
                        __hInst = (HINSTANCE)hInst.DangerousGetHandle();
                    }
                    else
                    {
                        __hInst = (HINSTANCE)new IntPtr(0L);
                    }

                    return new SafeFileHandle((IntPtr)LoadImage(__hInst, pname, type, cx, cy, fuLoad), true);
                }
            }
            finally
            {
                if (h1)
                {
                    hInst.DangerousRelease();
                }
            }
        }

        public static SafeFileHandle CopyImage(SafeHandle h, GDI_IMAGE_TYPE type, int cx, int cy, IMAGE_FLAGS flags)
        {
            bool h0 = false;
            try
            {
                HANDLE __h;
                if (h is not null)
                {
                    h.DangerousAddRef(ref h0);
                    __h = (HANDLE)h.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException("h");
                }

                return new SafeFileHandle((IntPtr)CopyImage(__h, type, cx, cy, flags), true);
            }
            finally
            {
                if (h0)
                {
                    h.DangerousRelease();
                }
            }
        }

        public static BOOL DrawIconEx(HDC hdc, int xLeft, int yTop, SafeHandle hIcon, int cxWidth, int cyWidth, uint istepIfAniCur, SafeHandle? hbrFlickerFreeDraw, DI_FLAGS diFlags)
        {
            bool h3 = false;
            bool h7 = false;
            try
            {
                HICON __hIcon;
                if (hIcon is not null)
                {
                    hIcon.DangerousAddRef(ref h3);
                    __hIcon = (HICON)hIcon.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException("hIcon");
                }

                HBRUSH __hbrFlickerFreeDraw = default;
                if (hbrFlickerFreeDraw is not null)
                {
                    hbrFlickerFreeDraw.DangerousAddRef(ref h7);
                    __hbrFlickerFreeDraw = (HBRUSH)hbrFlickerFreeDraw.DangerousGetHandle();
                }
                else
                {
                    __hbrFlickerFreeDraw = (HBRUSH)new IntPtr(0L);
                }

                return DrawIconEx(hdc, xLeft, yTop, __hIcon, cxWidth, cyWidth, istepIfAniCur, __hbrFlickerFreeDraw, diFlags);
            }
            finally
            {
                if (h3)
                {
                    hIcon.DangerousRelease();
                }

                if (h7)
                {
                    hbrFlickerFreeDraw.DangerousRelease();
                }
            }
        }

        public static unsafe DestroyIconSafeHandle CreateIconIndirect(in ICONINFO piconinfo)
        {
            fixed (ICONINFO* ppiconinfo = &piconinfo)
            {
                return new DestroyIconSafeHandle((IntPtr)CreateIconIndirect(ppiconinfo), true);
            }
        }
    }
}

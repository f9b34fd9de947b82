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
            bool param0_addRef = false;
            try
            {
                fixed (MENUINFO* pparam1 = &param1)
                {
                    HMENU __param0;
                    if (param0 is not null)
                    {
                        param0.DangerousAddRef(ref param0_addRef);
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
                if (param0_addRef)
                {
                    param0.DangerousRelease();
                }
            }
        }

        public static unsafe BOOL InsertMenuItem(SafeHandle hmenu, uint item, BOOL fByPosition, in MENUITEMINFOW lpmi)
        {
            bool hmenu_addRef = false;
            try
            {
                fixed (MENUITEMINFOW* plpmi = &lpmi)
                {
                    HMENU __hmenu;
                    if (hmenu is not null)
                    {
                        hmenu.DangerousAddRef(ref hmenu_addRef);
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
                if (hmenu_addRef)
                {
                    hmenu.DangerousRelease();
                }
            }
        }

        public static unsafe BOOL GetMenuItemInfo(SafeHandle hmenu, uint item, BOOL fByPosition, ref MENUITEMINFOW lpmii)
        {
            bool hmenu_addRef = false;
            try
            {
                fixed (MENUITEMINFOW* plpmii = &lpmii)
                {
                    HMENU __hmenu;
                    if (hmenu is not null)
                    {
                        hmenu.DangerousAddRef(ref hmenu_addRef);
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
                if (hmenu_addRef)
                {
                    hmenu.DangerousRelease();
                }
            }
        }

        public static unsafe BOOL SetMenuItemInfo(SafeHandle hmenu, uint item, BOOL fByPositon, in MENUITEMINFOW lpmii)
        {
            bool hmenu_addRef = false;
            try
            {
                fixed (MENUITEMINFOW* plpmii = &lpmii)
                {
                    HMENU __hmenu;
                    if (hmenu is not null)
                    {
                        hmenu.DangerousAddRef(ref hmenu_addRef);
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
                if (hmenu_addRef)
                {
                    hmenu.DangerousRelease();
                }
            }
        }

        public static uint GetMenuDefaultItem(SafeHandle hMenu, uint fByPos, GET_MENU_DEFAULT_ITEM_FLAGS gmdiFlags)
        {
            bool hMenu_addRef = false;
            try
            {
                HMENU __hMenu;
                if (hMenu is not null)
                {
                    hMenu.DangerousAddRef(ref hMenu_addRef);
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
                if (hMenu_addRef)
                {
                    hMenu.DangerousRelease();
                }
            }
        }

        public static BOOL SetMenuDefaultItem(SafeHandle hMenu, uint uItem, uint fByPos)
        {
            bool hMenu_addRef = false;
            try
            {
                HMENU __hMenu;
                if (hMenu is not null)
                {
                    hMenu.DangerousAddRef(ref hMenu_addRef);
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
                if (hMenu_addRef)
                {
                    hMenu.DangerousRelease();
                }
            }
        }

        public static unsafe BOOL GetMenuItemRect(HWND hWnd, SafeHandle hMenu, uint uItem, out RECT lprcItem)
        {
            bool hMenu_addRef = false;
            try
            {
                fixed (RECT* plprcItem = &lprcItem)
                {
                    HMENU __hMenu;
                    if (hMenu is not null)
                    {
                        hMenu.DangerousAddRef(ref hMenu_addRef);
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
                if (hMenu_addRef)
                {
                    hMenu.DangerousRelease();
                }
            }
        }

        public static int MenuItemFromPoint(HWND hWnd, SafeHandle hMenu, Point ptScreen)
        {
            bool hMenu_addRef = false;
            try
            {
                HMENU __hMenu;
                if (hMenu is not null)
                {
                    hMenu.DangerousAddRef(ref hMenu_addRef);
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
                if (hMenu_addRef)
                {
                    hMenu.DangerousRelease();
                }
            }
        }

        public static uint DragObject(HWND hwndParent, HWND hwndFrom, uint fmt, UIntPtr data, SafeHandle hcur)
        {
            bool hcur_addRef = false;
            try
            {
                HCURSOR __hcur = default;
                if (hcur is not null)
                {
                    hcur.DangerousAddRef(ref hcur_addRef);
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
                if (hcur_addRef)
                {
                    hcur.DangerousRelease();
                }
            }
        }

        public static BOOL DrawIcon(HDC hDC, int X, int Y, SafeHandle hIcon)
        {
            bool hIcon_addRef = false;
            try
            {
                HICON __hIcon;
                if (hIcon is not null)
                {
                    hIcon.DangerousAddRef(ref hIcon_addRef);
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
                if (hIcon_addRef)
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
            bool hData_addRef = false;
            try
            {
                fixed (char* plpString = lpString)
                {
                    HANDLE __hData = default;
                    if (hData is not null)
                    {
                        hData.DangerousAddRef(ref hData_addRef);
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
                if (hData_addRef)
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
            bool hCursor_addRef = false;
            try
            {
                HCURSOR __hCursor = default;
                if (hCursor is not null)
                {
                    hCursor.DangerousAddRef(ref hCursor_addRef);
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
                if (hCursor_addRef)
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
            bool hBitmap_addRef = false;
            try
            {
                HBITMAP __hBitmap = default;
                if (hBitmap is not null)
                {
                    hBitmap.DangerousAddRef(ref hBitmap_addRef);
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
                if (hBitmap_addRef)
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
            bool hmod_addRef = false;
            try
            {
                HINSTANCE __hmod = default;
                if (hmod is not null)
                {
                    hmod.DangerousAddRef(ref hmod_addRef);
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
                if (hmod_addRef)
                {
                    hmod.DangerousRelease();
                }
            }
        }

        public static LRESULT CallNextHookEx(SafeHandle? hhk, int nCode, WPARAM wParam, LPARAM lParam)
        {
            bool hhk_addRef = false;
            try
            {
                HHOOK __hhk = default;
                if (hhk is not null)
                {
                    hhk.DangerousAddRef(ref hhk_addRef);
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
                if (hhk_addRef)
                {
                    hhk.DangerousRelease();
                }
            }
        }

        public static BOOL CheckMenuRadioItem(SafeHandle hmenu, uint first, uint last, uint check, uint flags)
        {
            bool hmenu_addRef = false;
            try
            {
                HMENU __hmenu;
                if (hmenu is not null)
                {
                    hmenu.DangerousAddRef(ref hmenu_addRef);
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
                if (hmenu_addRef)
                {
                    hmenu.DangerousRelease();
                }
            }
        }

        public static unsafe DestroyCursorSafeHandle LoadCursor(SafeHandle? hInstance, [MarshalAs(UnmanagedType.LPWStr)] string lpCursorName)
        {
            bool hInstance_addRef = false;
            try
            {
                fixed (char* plpCursorName = lpCursorName)
                {
                    HINSTANCE __hInstance = default;
                    if (hInstance is not null)
                    {
                        hInstance.DangerousAddRef(ref hInstance_addRef);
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
                if (hInstance_addRef)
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
            bool hInst_addRef = false;
            try
            {
                HINSTANCE __hInst = default;
                if (hInst is not null)
                {
                    hInst.DangerousAddRef(ref hInst_addRef);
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
                if (hInst_addRef)
                {
                    hInst.DangerousRelease();
                }
            }
        }

        public static BOOL SetSystemCursor(SafeHandle hcur, SYSTEM_CURSOR_ID id)
        {
            bool hcur_addRef = false;
            try
            {
                HCURSOR __hcur;
                if (hcur is not null)
                {
                    hcur.DangerousAddRef(ref hcur_addRef);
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
                if (hcur_addRef)
                {
                    hcur.DangerousRelease();
                }
            }
        }

        public static unsafe DestroyIconSafeHandle LoadIcon(SafeHandle? hInstance, [MarshalAs(UnmanagedType.LPWStr)] string lpIconName)
        {
            bool hInstance_addRef = false;
            try
            {
                fixed (char* plpIconName = lpIconName)
                {
                    HINSTANCE __hInstance = default;
                    if (hInstance is not null)
                    {
                        hInstance.DangerousAddRef(ref hInstance_addRef);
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
                if (hInstance_addRef)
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
            bool hInstance_addRef = false;
            try
            {
                HINSTANCE __hInstance = default;
                if (hInstance is not null)
                {
                    hInstance.DangerousAddRef(ref hInstance_addRef);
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
                if (hInstance_addRef)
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
            bool hInst_addRef = false;
            try
            {
                fixed (char* pname = name)
                {
                    HINSTANCE __hInst = default;
                    if (hInst is not null)
                    {
                        hInst.DangerousAddRef(ref hInst_addRef);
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
                if (hInst_addRef)
                {
                    hInst.DangerousRelease();
                }
            }
        }

        public static SafeFileHandle CopyImage(SafeHandle h, GDI_IMAGE_TYPE type, int cx, int cy, IMAGE_FLAGS flags)
        {
            bool h_addRef = false;
            try
            {
                HANDLE __h;
                if (h is not null)
                {
                    h.DangerousAddRef(ref h_addRef);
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
                if (h_addRef)
                {
                    h.DangerousRelease();
                }
            }
        }

        public static BOOL DrawIconEx(HDC hdc, int xLeft, int yTop, SafeHandle hIcon, int cxWidth, int cyWidth, uint istepIfAniCur, SafeHandle? hbrFlickerFreeDraw, DI_FLAGS diFlags)
        {
            bool hIcon_addRef = false;
            bool hbrFlickerFreeDraw_addRef = false;
            try
            {
                HICON __hIcon;
                if (hIcon is not null)
                {
                    hIcon.DangerousAddRef(ref hIcon_addRef);
                    __hIcon = (HICON)hIcon.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException("hIcon");
                }

                HBRUSH __hbrFlickerFreeDraw = default;
                if (hbrFlickerFreeDraw is not null)
                {
                    hbrFlickerFreeDraw.DangerousAddRef(ref hbrFlickerFreeDraw_addRef);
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
                if (hIcon_addRef)
                {
                    hIcon.DangerousRelease();
                }

                if (hbrFlickerFreeDraw_addRef)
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

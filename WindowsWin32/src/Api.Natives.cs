// Raw P/Invoke declarations whose names clash with a friendly wrapper in Api, so the wrappers
// (and the SafeHandle classes) reach them as Api members.
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;
using Windows.Win32.Security;
using Windows.Win32.System.DataExchange;
using Windows.Win32.System.Power;
using Windows.Win32.System.Shutdown;
using Windows.Win32.System.StationsAndDesktops;
using Windows.Win32.System.Threading;
using Windows.Win32.System.WindowsProgramming;
using Windows.Win32.UI.Accessibility;
using Windows.Win32.UI.Controls;
using Windows.Win32.UI.HiDpi;
using Windows.Win32.UI.Input.KeyboardAndMouse;
using Windows.Win32.UI.Input.Pointer;
using Windows.Win32.UI.Input.Touch;
using Windows.Win32.UI.Input;
using Windows.Win32.UI.TextServices;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32
{
    public static unsafe partial class Api
    {
        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint GetRawInputDeviceList(RAWINPUTDEVICELIST* pRawInputDeviceList, uint* puiNumDevices, uint cbSize);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetCurrentInputMessageSource(INPUT_MESSAGE_SOURCE* inputMessageSource);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetCIMSSM(INPUT_MESSAGE_SOURCE* inputMessageSource);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "LoadKeyboardLayoutW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HKL LoadKeyboardLayout(PCWSTR pwszKLID, ACTIVATE_KEYBOARD_LAYOUT_FLAGS Flags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte* lpKeyState, PWSTR pwszBuff, int cchBuff, uint wFlags, HKL dwhkl);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int GetKeyboardLayoutList(int clpList, HKL* lpList);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int GetMouseMovePointsEx(uint cbSize, MOUSEMOVEPOINT* lppt, MOUSEMOVEPOINT* lpptBuf, int clpptBuf, GET_MOUSE_MOVE_POINTS_EX_RESOLUTION resolution);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL TrackMouseEvent(TRACKMOUSEEVENT* lpEventTrack);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint GetRawInputData(HRAWINPUT hRawInput, RAW_INPUT_DATA_COMMAND_FLAGS uiCommand, void* pData, uint* pcbSize, uint cbSizeHeader);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetKeyboardState(byte* lpKeyState);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetKeyboardState(byte* lpKeyState);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int ToAscii(uint uVirtKey, uint uScanCode, byte* lpKeyState, ushort* lpChar, uint uFlags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int ToAsciiEx(uint uVirtKey, uint uScanCode, byte* lpKeyState, ushort* lpChar, uint uFlags, HKL dwhkl);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte* lpKeyState, PWSTR pwszBuff, int cchBuff, uint wFlags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint SendInput(uint cpInputs, INPUT* pInputs, int cbSize);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetLastInputInfo(LASTINPUTINFO* plii);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL InjectTouchInput(uint ccontacts, POINTER_TOUCH_INFO* contacts);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerType(uint pointerId, POINTER_INPUT_TYPE* pointerType);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerCursorId(uint pointerId, uint* cursorId);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerInfo(uint pointerId, POINTER_INFO* pointerInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerInfoHistory(uint pointerId, uint* entriesCount, POINTER_INFO* pointerInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerFrameInfo(uint pointerId, uint* pointerCount, POINTER_INFO* pointerInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerFrameInfoHistory(uint pointerId, uint* entriesCount, uint* pointerCount, POINTER_INFO* pointerInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerTouchInfo(uint pointerId, POINTER_TOUCH_INFO* touchInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerTouchInfoHistory(uint pointerId, uint* entriesCount, POINTER_TOUCH_INFO* touchInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerFrameTouchInfo(uint pointerId, uint* pointerCount, POINTER_TOUCH_INFO* touchInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerFrameTouchInfoHistory(uint pointerId, uint* entriesCount, uint* pointerCount, POINTER_TOUCH_INFO* touchInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerPenInfo(uint pointerId, POINTER_PEN_INFO* penInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerPenInfoHistory(uint pointerId, uint* entriesCount, POINTER_PEN_INFO* penInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerFramePenInfo(uint pointerId, uint* pointerCount, POINTER_PEN_INFO* penInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerFramePenInfoHistory(uint pointerId, uint* entriesCount, uint* pointerCount, POINTER_PEN_INFO* penInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL InjectSyntheticPointerInput(HSYNTHETICPOINTERDEVICE device, POINTER_TYPE_INFO* pointerInfo, uint cpointerInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerInputTransform(uint pointerId, uint cinputTransform, INPUT_TRANSFORM* inputTransform);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerDevices(uint* deviceCount, POINTER_DEVICE_INFO* pointerDevices);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerDevice(HANDLE device, POINTER_DEVICE_INFO* pointerDevice);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerDeviceProperties(HANDLE device, uint* propertyCount, POINTER_DEVICE_PROPERTY* pointerProperties);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint GetRawInputDeviceInfo(HANDLE hDevice, RAW_INPUT_DEVICE_INFO_COMMAND uiCommand, void* pData, uint* pcbSize);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerDeviceRects(HANDLE device, RECT* pointerDeviceRect, RECT* displayRect);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPointerDeviceCursors(HANDLE device, uint* cursorCount, POINTER_DEVICE_CURSOR_INFO* deviceCursors);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetRawPointerDeviceData(uint pointerId, uint historyCount, uint cpProperties, POINTER_DEVICE_PROPERTY* pProperties, int* pValues);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetTouchInputInfo(HTOUCHINPUT hTouchInput, uint cpInputs, TOUCHINPUT* pInputs, int cbSize);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetGestureInfo(HGESTUREINFO hGestureInfo, GESTUREINFO* pGestureInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetGestureExtraArgs(HGESTUREINFO hGestureInfo, uint cpExtraArgs, byte* pExtraArgs);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetGestureConfig(HWND hwnd, uint dwReserved, uint cpGestureConfig, GESTURECONFIG* pGestureConfig, uint cbSize);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetGestureConfig(HWND hwnd, uint dwReserved, uint dwFlags, uint* pcIDs, GESTURECONFIG* pGestureConfig, uint cbSize);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "LoadStringW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int LoadString(HINSTANCE hInstance, uint uID, PWSTR lpBuffer, int cchBufferMax);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "wvsprintfW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int wvsprintf(PWSTR param0, PCWSTR param1, sbyte* arglist);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "wsprintfW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int wsprintf(PWSTR param0, PCWSTR param1);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "RegisterWindowMessageW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint RegisterWindowMessage(PCWSTR lpString);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "GetMessageW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetMessage(MSG* lpMsg, HWND hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint GetRawInputBuffer(RAWINPUT* pData, uint* pcbSize, uint cbSizeHeader);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL TranslateMessage(MSG* lpMsg);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "DispatchMessageW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern LRESULT DispatchMessage(MSG* lpMsg);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "PeekMessageW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL PeekMessage(MSG* lpMsg, HWND hWnd, uint wMsgFilterMin, uint wMsgFilterMax, PEEK_MESSAGE_REMOVE_TYPE wRemoveMsg);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "RegisterDeviceNotificationW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HDEVNOTIFY RegisterDeviceNotification(HANDLE hRecipient, void* NotificationFilter, REGISTER_NOTIFICATION_FLAGS Flags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint InSendMessageEx(void* lpReserved);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "UnregisterClassW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL UnregisterClass(PCWSTR lpClassName, HINSTANCE hInstance);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL RegisterRawInputDevices(RAWINPUTDEVICE* pRawInputDevices, uint cpRawInputDevices, uint cbSize);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "GetClassInfoW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetClassInfo(HINSTANCE hInstance, PCWSTR lpClassName, out WNDCLASSW lpWndClass);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "GetClassInfoExW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetClassInfoEx(HINSTANCE hInstance, PCWSTR lpszClass, out WNDCLASSEXW lpwcx);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint GetRegisteredRawInputDevices(RAWINPUTDEVICE* pRawInputDevices, uint* puiNumDevices, uint cbSize);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL IsMenu(HMENU hMenu);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL UpdateLayeredWindowIndirect(HWND hWnd, UPDATELAYEREDWINDOWINFO* pULWInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetMenuItemBitmaps(HMENU hMenu_local, uint uPosition, MENU_ITEM_FLAGS uFlags, HBITMAP hBitmapUnchecked_local, HBITMAP hBitmapChecked_local);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetMenuInfo(HMENU param0_local, MENUINFO* pparam1);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "CreateDialogIndirectParamW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HWND CreateDialogIndirectParam(HINSTANCE hInstance_local, DLGTEMPLATE* plpTemplate, HWND hWndParent, DLGPROC lpDialogFunc, LPARAM dwInitParam);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "DialogBoxParamW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern nint DialogBoxParam(HINSTANCE hInstance_local, PCWSTR plpTemplateName, HWND hWndParent, DLGPROC lpDialogFunc, LPARAM dwInitParam);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "DialogBoxIndirectParamW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern nint DialogBoxIndirectParam(HINSTANCE hInstance_local, DLGTEMPLATE* phDialogTemplate, HWND hWndParent, DLGPROC lpDialogFunc, LPARAM dwInitParam);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "SetDlgItemTextW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetDlgItemText(HWND hDlg, int nIDDlgItem, PCWSTR plpString);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "CallMsgFilterW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL CallMsgFilter(MSG* plpMsg, int nCode);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "CharToOemW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL CharToOem(PCWSTR ppSrc, PSTR pDst);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL FlashWindowEx(FLASHWINFO* ppfwi);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "CharToOemBuffW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL CharToOemBuff(PCWSTR plpszSrc, PSTR lpszDst, uint cchDstLength);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "CharUpperW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern PWSTR CharUpper(PWSTR lpsz_local);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "CharUpperBuffW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint CharUpperBuff(PWSTR lpsz_local, uint cchLength);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "CharLowerW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern PWSTR CharLower(PWSTR lpsz_local);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "CharLowerBuffW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint CharLowerBuff(PWSTR lpsz_local, uint cchLength);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "CharNextW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern PWSTR CharNext(PCWSTR plpsz);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "CharPrevW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern PWSTR CharPrev(PCWSTR plpszStart, PCWSTR plpszCurrent);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetWindowPlacement(HWND hWnd, WINDOWPLACEMENT* plpwndpl);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern WAIT_EVENT MsgWaitForMultipleObjects(uint cpHandles, HANDLE* ppHandles, BOOL fWaitAll, uint dwMilliseconds, QUEUE_STATUS_FLAGS dwWakeMask);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern WAIT_EVENT MsgWaitForMultipleObjectsEx(uint cpHandles, HANDLE* ppHandles, uint dwMilliseconds, QUEUE_STATUS_FLAGS dwWakeMask, MSG_WAIT_FOR_MULTIPLE_OBJECTS_EX_FLAGS dwFlags);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "LoadAcceleratorsW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HACCEL LoadAccelerators(HINSTANCE hInstance_local, PCWSTR plpTableName);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "CreateAcceleratorTableW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HACCEL CreateAcceleratorTable(ACCEL* ppaccel, int cpaccel);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "CopyAcceleratorTableW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int CopyAcceleratorTable(HACCEL hAccelSrc_local, ACCEL* plpAccelDst, int clpAccelDst);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetWindowPlacement(HWND hWnd, WINDOWPLACEMENT* plpwndpl);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "TranslateAcceleratorW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int TranslateAccelerator(HWND hWnd, HACCEL hAccTable_local, MSG* plpMsg);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "LoadMenuW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HMENU LoadMenu(HINSTANCE hInstance_local, PCWSTR plpMenuName);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetWindowDisplayAffinity(HWND hWnd, uint* ppdwAffinity);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetMenu(HWND hWnd, HMENU hMenu_local);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "ChangeMenuW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL ChangeMenu(HMENU hMenu_local, uint cmd, PCWSTR plpszNewItem, uint cmdInsert, uint flags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL HiliteMenuItem(HWND hWnd, HMENU hMenu_local, uint uIDHiliteItem, uint uHilite);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "GetMenuStringW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int GetMenuString(HMENU hMenu_local, uint uIDItem, PWSTR lpString, int cchMax, MENU_ITEM_FLAGS flags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint GetMenuState(HMENU hMenu_local, uint uId, MENU_ITEM_FLAGS uFlags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint CheckMenuItem(HMENU hMenu_local, uint uIDCheckItem, uint uCheck);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL EnableMenuItem(HMENU hMenu_local, uint uIDEnableItem, MENU_ITEM_FLAGS uEnable);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HMENU GetSubMenu(HMENU hMenu_local, int nPos);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint GetMenuItemID(HMENU hMenu_local, int nPos);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int GetMenuItemCount(HMENU hMenu_local);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "InsertMenuW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL InsertMenu(HMENU hMenu_local, uint uPosition, MENU_ITEM_FLAGS uFlags, nuint uIDNewItem, PCWSTR plpNewItem);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "AppendMenuW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL AppendMenu(HMENU hMenu_local, MENU_ITEM_FLAGS uFlags, nuint uIDNewItem, PCWSTR plpNewItem);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "ModifyMenuW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL ModifyMenu(HMENU hMnu_local, uint uPosition, MENU_ITEM_FLAGS uFlags, nuint uIDNewItem, PCWSTR plpNewItem);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "CreateDialogParamW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HWND CreateDialogParam(HINSTANCE hInstance_local, PCWSTR plpTemplateName, HWND hWndParent, DLGPROC lpDialogFunc, LPARAM dwInitParam);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL RemoveMenu(HMENU hMenu_local, uint uPosition, MENU_ITEM_FLAGS uFlags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL DeleteMenu(HMENU hMenu_local, uint uPosition, MENU_ITEM_FLAGS uFlags);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "SetMenuItemInfoW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetMenuItemInfo(HMENU hmenu, uint item, BOOL fByPositon, MENUITEMINFOW* plpmii);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint GetMenuDefaultItem(HMENU hMenu, uint fByPos, GET_MENU_DEFAULT_ITEM_FLAGS gmdiFlags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetMenuDefaultItem(HMENU hMenu, uint uItem, uint fByPos);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetMenuItemRect(HWND hWnd, HMENU hMenu, uint uItem, RECT* plprcItem);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int MenuItemFromPoint(HWND hWnd, HMENU hMenu, global::System.Drawing.Point ptScreen);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint DragObject(HWND hwndParent, HWND hwndFrom, uint fmt, UIntPtr data, HCURSOR hcur);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL DrawIcon(HDC hDC, int X, int Y, HICON hIcon);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetScrollRange(HWND hWnd, SCROLLBAR_CONSTANTS nBar, int* plpMinPos, int* plpMaxPos);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "SetPropW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetProp(HWND hWnd, PCWSTR plpString, HANDLE hData);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetMenuInfo(HMENU param0, MENUINFO* pparam1);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "GetPropW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HANDLE GetProp(HWND hWnd, PCWSTR plpString);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "RemovePropW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HANDLE RemoveProp(HWND hWnd, PCWSTR plpString);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "SetWindowTextW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetWindowText(HWND hWnd, PCWSTR plpString);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetClientRect(HWND hWnd, RECT* plpRect);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetWindowRect(HWND hWnd, RECT* plpRect);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL AdjustWindowRect(RECT* plpRect, WINDOW_STYLE dwStyle, BOOL bMenu);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL AdjustWindowRectEx(RECT* plpRect, WINDOW_STYLE dwStyle, BOOL bMenu, WINDOW_EX_STYLE dwExStyle);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "MessageBoxW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern MESSAGEBOX_RESULT MessageBox(HWND hWnd, PCWSTR plpText, PCWSTR plpCaption, MESSAGEBOX_STYLE uType);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "MessageBoxExW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern MESSAGEBOX_RESULT MessageBoxEx(HWND hWnd, PCWSTR plpText, PCWSTR plpCaption, MESSAGEBOX_STYLE uType, ushort wLanguageId);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HCURSOR SetCursor(HCURSOR hCursor);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetCursorPos(global::System.Drawing.Point* plpPoint);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetPhysicalCursorPos(global::System.Drawing.Point* plpPoint);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetClipCursor(RECT* plpRect);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL CreateCaret(HWND hWnd, HBITMAP hBitmap, int nWidth, int nHeight);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetCaretPos(global::System.Drawing.Point* plpPoint);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL LogicalToPhysicalPoint(HWND hWnd, global::System.Drawing.Point* plpPoint);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL PhysicalToLogicalPoint(HWND hWnd, global::System.Drawing.Point* plpPoint);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetProcessDefaultLayout(uint* ppdwDefaultLayout);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "FindWindowW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HWND FindWindow(PCWSTR plpClassName, PCWSTR plpWindowName);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "FindWindowExW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HWND FindWindowEx(HWND hWndParent, HWND hWndChildAfter, PCWSTR plpszClass, PCWSTR plpszWindow);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "SetWindowsHookExW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HHOOK SetWindowsHookEx(WINDOWS_HOOK_ID idHook, HOOKPROC lpfn, HINSTANCE hmod, uint dwThreadId);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern LRESULT CallNextHookEx(HHOOK hhk, int nCode, WPARAM wParam, LPARAM lParam);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "InsertMenuItemW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL InsertMenuItem(HMENU hmenu, uint item, BOOL fByPosition, MENUITEMINFOW* plpmi);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL CheckMenuRadioItem(HMENU hmenu, uint first, uint last, uint check, uint flags);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "LoadCursorW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HCURSOR LoadCursor(HINSTANCE hInstance, PCWSTR plpCursorName);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "LoadCursorFromFileW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HCURSOR LoadCursorFromFile(PCWSTR plpFileName);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HCURSOR CreateCursor(HINSTANCE hInst, int xHotSpot, int yHotSpot, int nWidth, int nHeight, void* pvANDPlane, void* pvXORPlane);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetSystemCursor(HCURSOR hcur, SYSTEM_CURSOR_ID id);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "LoadIconW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HICON LoadIcon(HINSTANCE hInstance, PCWSTR plpIconName);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "PrivateExtractIconsW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint PrivateExtractIcons(PCWSTR pszFileName, int nIconIndex, int cxIcon, int cyIcon, HICON* phicon, uint* piconid, uint nIcons, uint flags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HICON CreateIcon(HINSTANCE hInstance, int nWidth, int nHeight, byte cPlanes, byte cBitsPixel, byte* lpbANDbits, byte* lpbXORbits);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int LookupIconIdFromDirectory(byte* ppresbits, BOOL fIcon);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int LookupIconIdFromDirectoryEx(byte* ppresbits, BOOL fIcon, int cxDesired, int cyDesired, IMAGE_FLAGS Flags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HICON CreateIconFromResource(byte* ppresbits, uint cpresbits, BOOL fIcon, uint dwVer);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HICON CreateIconFromResourceEx(byte* ppresbits, uint cpresbits, BOOL fIcon, uint dwVer, int cxDesired, int cyDesired, IMAGE_FLAGS Flags);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "LoadImageW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HANDLE LoadImage(HINSTANCE hInst, PCWSTR pname, GDI_IMAGE_TYPE type, int cx, int cy, IMAGE_FLAGS fuLoad);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HANDLE CopyImage(HANDLE h, GDI_IMAGE_TYPE type, int cx, int cy, IMAGE_FLAGS flags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL DrawIconEx(HDC hdc, int xLeft, int yTop, HICON hIcon, int cxWidth, int cyWidth, uint istepIfAniCur, HBRUSH hbrFlickerFreeDraw, DI_FLAGS diFlags);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "GetMenuItemInfoW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetMenuItemInfo(HMENU hmenu, uint item, BOOL fByPosition, MENUITEMINFOW* plpmii);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HICON CreateIconIndirect(ICONINFO* ppiconinfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HPOWERNOTIFY RegisterPowerSettingNotification(HANDLE hRecipient, Guid* PowerSettingGuid, uint Flags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HPOWERNOTIFY RegisterSuspendResumeNotification(HANDLE hRecipient, REGISTER_NOTIFICATION_FLAGS Flags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL UnregisterSuspendResumeNotification(HPOWERNOTIFY Handle);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL DdeSetQualityOfService(HWND hwndClient, SECURITY_QUALITY_OF_SERVICE* pqosNew, SECURITY_QUALITY_OF_SERVICE* pqosPrev);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL UnpackDDElParam(uint msg, LPARAM lParam, UIntPtr* puiLo, UIntPtr* puiHi);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "DdeInitializeW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint DdeInitialize(uint* pidInst, PFNCALLBACK pfnCallback, DDE_INITIALIZE_COMMAND afCmd, uint ulRes);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint DdeQueryConvInfo(HCONV hConv, uint idTransaction, CONVINFO* pConvInfo);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HDDEDATA DdeCreateDataHandle(uint idInst, byte* pSrc, uint cpSrc, uint cbOff, HSZ hszItem, uint wFmt, uint afCmd);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HDDEDATA DdeAddData(HDDEDATA hData, byte* pSrc, uint cpSrc, uint cbOff);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint DdeGetData(HDDEDATA hData, byte* pDst, uint cpDst, uint cbOff);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "DdeCreateStringHandleW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HSZ DdeCreateStringHandle(uint idInst, PCWSTR psz, int iCodePage);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HANDLE SetClipboardData(uint uFormat, HANDLE hMem);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "RegisterClipboardFormatW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint RegisterClipboardFormat(PCWSTR lpszFormat);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int GetPriorityClipboardFormat(uint* paFormatPriorityList, int cpaFormatPriorityList);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetUpdatedClipboardFormats(uint* lpuiFormats, uint clpuiFormats, uint* pcFormatsOut);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL ShutdownBlockReasonCreate(HWND hWnd, PCWSTR pwszReason);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL ShutdownBlockReasonQuery(HWND hWnd, PWSTR pwszBuff, uint* pcchBuff);

        [DllImport("KERNEL32.dll", ExactSpelling = true, EntryPoint = "LoadLibraryW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HMODULE LoadLibrary(PCWSTR lpLibFileName);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "OpenDesktopW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HDESK OpenDesktop(PCWSTR lpszDesktop, DESKTOP_CONTROL_FLAGS dwFlags, BOOL fInherit, uint dwDesiredAccess);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "EnumDesktopsW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL EnumDesktops(HWINSTA hwinsta, DESKTOPENUMPROCW lpEnumFunc, LPARAM lParam);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL EnumDesktopWindows(HDESK hDesktop, WNDENUMPROC lpfn, LPARAM lParam);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SwitchDesktop(HDESK hDesktop);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetThreadDesktop(HDESK hDesktop);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "OpenWindowStationW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HWINSTA OpenWindowStation(PCWSTR lpszWinSta, BOOL fInherit, uint dwDesiredAccess);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetProcessWindowStation(HWINSTA hWinSta);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "GetUserObjectInformationW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetUserObjectInformation(HANDLE hObj, USER_OBJECT_INFORMATION_INDEX nIndex, void* pvInfo, uint nLength, uint* lpnLengthNeeded);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "SetUserObjectInformationW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetUserObjectInformation(HANDLE hObj, int nIndex, void* pvInfo, uint nLength);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint WaitForInputIdle(HANDLE hProcess, uint dwMilliseconds);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint GetGuiResources(HANDLE hProcess, GET_GUI_RESOURCES_FLAGS uiFlags);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL IsImmersiveProcess(HANDLE hProcess);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL IMPGetIMEA(HWND param0, IMEPROA* param1);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL IMPGetIMEW(HWND param0, IMEPROW* param1);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL IMPQueryIMEA(IMEPROA* param0);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL IMPQueryIMEW(IMEPROW* param0);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL IMPSetIMEA(HWND param0, IMEPROA* param1);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL IMPSetIMEW(HWND param0, IMEPROW* param1);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL EvaluateProximityToRect(RECT* controlBoundingBox, TOUCH_HIT_TESTING_INPUT* pHitTestingInput, TOUCH_HIT_TESTING_PROXIMITY_EVALUATION* pProximityEval);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL EvaluateProximityToPolygon(uint numVertices, global::System.Drawing.Point* controlPolygon, TOUCH_HIT_TESTING_INPUT* pHitTestingInput, TOUCH_HIT_TESTING_PROXIMITY_EVALUATION* pProximityEval);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern LRESULT PackTouchHitTestingProximityEvaluation(TOUCH_HIT_TESTING_INPUT* pHitTestingInput, TOUCH_HIT_TESTING_PROXIMITY_EVALUATION* pProximityEval);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL UserHandleGrantAccess(HANDLE hUserHandle, HANDLE hJob, BOOL bGrant);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetWindowFeedbackSetting(HWND hwnd, FEEDBACK_TYPE feedback, uint dwFlags, uint* pSize, void* config);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "DlgDirListW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int DlgDirList(HWND hDlg, PWSTR lpPathSpec, int nIDListBox, int nIDStaticPath, DLG_DIR_LIST_FILE_TYPE uFileType);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "DlgDirListComboBoxW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int DlgDirListComboBox(HWND hDlg, PWSTR lpPathSpec, int nIDComboBox, int nIDStaticPath, DLG_DIR_LIST_FILE_TYPE uFiletype);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int SetScrollInfo(HWND hwnd, SCROLLBAR_CONSTANTS nBar, SCROLLINFO* lpsi, BOOL redraw);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL GetComboBoxInfo(HWND hwndCombo, COMBOBOXINFO* pcbi);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL AdjustWindowRectExForDpi(RECT* lpRect, WINDOW_STYLE dwStyle, BOOL bMenu, WINDOW_EX_STYLE dwExStyle, uint dpi);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL LogicalToPhysicalPointForPerMonitorDPI(HWND hWnd, global::System.Drawing.Point* lpPoint);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL PhysicalToLogicalPointForPerMonitorDPI(HWND hWnd, global::System.Drawing.Point* lpPoint);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint GetSystemDpiForProcess(HANDLE hProcess);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern DPI_AWARENESS_CONTEXT GetDpiAwarenessContextForProcess(HANDLE hProcess);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL SetMenuContextHelpId(HMENU param0, uint param1);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint GetMenuContextHelpId(HMENU param0);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "WinHelpW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL WinHelp(HWND hWndMain, PCWSTR lpszHelp, uint uCommand, nuint dwData);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HWINEVENTHOOK SetWinEventHook(uint eventMin, uint eventMax, HMODULE hmodWinEventProc, WINEVENTPROC pfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "CreateWindowExW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HWND CreateWindowEx(WINDOW_EX_STYLE dwExStyle, PCWSTR lpClassName, PCWSTR lpWindowName, WINDOW_STYLE dwStyle, int X, int Y, int nWidth, int nHeight, HWND hWndParent, HMENU hMenu, HINSTANCE hInstance, void* lpParam);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL CloseDesktop(HDESK hDesktop);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL CloseWindowStation(HWINSTA hWinSta);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL DestroyAcceleratorTable(HACCEL hAccel);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL DestroyCursor(HCURSOR hCursor);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL DestroyIcon(HICON hIcon);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL DestroyMenu(HMENU hMenu);

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL FreeLibrary(HMODULE hLibModule);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL UnhookWinEvent(HWINEVENTHOOK hWinEventHook);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL UnhookWindowsHookEx(HHOOK hhk);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL UnregisterDeviceNotification(HDEVNOTIFY Handle);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern BOOL UnregisterPowerSettingNotification(HPOWERNOTIFY Handle);
    }
}

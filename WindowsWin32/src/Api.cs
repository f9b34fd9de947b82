/*
 * Adapts managed arguments to the raw pointer and handle forms of Win32 user-interface, desktop,
 * clipboard, DDE, power and DPI calls, and wraps some returned handles in SafeHandle types.
 * Strings, spans and in/ref/out structs are pinned with fixed for the span of one native call, so
 * the pointers passed never outlive that statement. Every SafeHandle argument follows one pattern:
 * add a reference, read the raw value, call, and release in finally only if the add succeeded, so
 * another thread cannot close the handle while native code uses it. The SafeHandle-taking methods
 * differ in whether a null wrapper throws or becomes a zero handle, and the handle-returning ones
 * differ in whether the new wrapper owns its handle.
 */
namespace Windows.Win32
{
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::Windows.Win32.Foundation;
    using global::Windows.Win32.Graphics.Gdi;
    using global::Windows.Win32.Security;
    using global::Windows.Win32.System.DataExchange;
    using global::Windows.Win32.System.Memory;
    using global::Windows.Win32.System.OleAutomation;
    using global::Windows.Win32.System.Power;
    using global::Windows.Win32.System.Shutdown;
    using global::Windows.Win32.System.StationsAndDesktops;
    using global::Windows.Win32.System.SystemInformation;
    using global::Windows.Win32.System.SystemServices;
    using global::Windows.Win32.System.Threading;
    using global::Windows.Win32.System.WindowsProgramming;
    using global::Windows.Win32.UI.Accessibility;
    using global::Windows.Win32.UI.Controls;
    using global::Windows.Win32.UI.HiDpi;
    using global::Windows.Win32.UI.WindowsAndMessaging;
    using Microsoft.Win32.SafeHandles;
    using static global::Windows.Win32.PInvoke;

    public static partial class Api
    {
        /// <summary>
        /// Forwards straight to __PInvoke__GetDeviceCaps with no conversion; the attribute declares
        /// 4-byte integer marshaling for the enum index.
        /// </summary>
        public static int GetDeviceCaps(HDC hdc, [MarshalAs(UnmanagedType.I4)] GET_DEVICE_CAPS_INDEX index) => __PInvoke__GetDeviceCaps(hdc, index);
        /// <summary>
        /// Pins the string so its characters can be passed as a PCWSTR, and a null string pins to a
        /// null pointer. The wrapper is created with ownsHandle true, so its release runs when it
        /// is disposed or finalized. A failed load still yields a wrapper holding whatever value
        /// the call returned.
        /// </summary>
        public static unsafe FreeLibrarySafeHandle LoadLibrary(string lpLibFileName) { fixed (char* _ = lpLibFileName) return new FreeLibrarySafeHandle((IntPtr)LoadLibrary((PCWSTR)_), ownsHandle: true); }
        /// <summary>
        /// Both handles are required, and a null one throws ArgumentNullException before the native
        /// call. Each handle has its own addRef flag, so the finally block releases exactly the
        /// handles that were successfully referenced.
        /// </summary>
        public static BOOL UserHandleGrantAccess(SafeHandle hUserHandle, SafeHandle hJob, BOOL bGrant)
        {
            // Stays false until DangerousAddRef succeeds. The finally block reads it to decide on
            // DangerousRelease, so a skipped or failed AddRef never causes an unmatched release.
            var hUserHandle_addRef = false;
            var hJob_addRef = false;
            try
            {
                HANDLE __local_hUserHandle;
                if (hUserHandle is object)
                {
                    // DangerousAddRef raises the handle's reference count so a concurrent Dispose
                    // cannot close it before the matching DangerousRelease. If the handle is
                    // already closed it throws ObjectDisposedException and the flag stays false.
                    hUserHandle.DangerousAddRef(ref hUserHandle_addRef);
                    // The raw value is read only after the reference is taken, so it stays valid
                    // through the native call below.
                    __local_hUserHandle = (HANDLE)hUserHandle.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(hUserHandle));
                }

                HANDLE __local_hJob;
                if (hJob is object)
                {
                    hJob.DangerousAddRef(ref hJob_addRef);
                    __local_hJob = (HANDLE)hJob.DangerousGetHandle();
                }
                else
                {
                    // If hUserHandle was already referenced, this throw still passes through
                    // finally, which releases hUserHandle alone.
                    throw new ArgumentNullException(nameof(hJob));
                }

                // Returns the native BOOL unchanged; a failure is not turned into an exception
                // here.
                return UserHandleGrantAccess(__local_hUserHandle, __local_hJob, bGrant);
            }
            finally
            {
                // Each release is guarded by its own flag, so a throw between the two acquisitions
                // undoes only the first.
                if (hUserHandle_addRef)
                {
                    hUserHandle.DangerousRelease();
                }

                if (hJob_addRef)
                {
                    hJob.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// The GUID, passed by in-reference, is pinned for the call, and hRecipient is referenced
        /// inside the fixed block; a null recipient throws. The notification handle is wrapped with
        /// ownsHandle true while the recipient reference is still held.
        /// </summary>
        public static unsafe UnregisterPowerSettingNotificationSafeHandle RegisterPowerSettingNotification(SafeHandle hRecipient, in Guid PowerSettingGuid, uint Flags)
        {
            var hRecipient_addRef = false;
            try
            {
                // Pins the in-parameter so its address can be passed as a Guid pointer; that
                // pointer is valid only inside this block.
                fixed (void* _ = &PowerSettingGuid)
                {
                    HANDLE __local_hRecipient;
                    if (hRecipient is object)
                    {
                        hRecipient.DangerousAddRef(ref hRecipient_addRef);
                        __local_hRecipient = (HANDLE)hRecipient.DangerousGetHandle();
                    }
                    else
                    {
                        throw new ArgumentNullException(nameof(hRecipient));
                    }
                    // The returned raw value goes through IntPtr into the owning wrapper, and the
                    // finally block then drops only the recipient's reference, not the new handle.
                    return new UnregisterPowerSettingNotificationSafeHandle((IntPtr)RegisterPowerSettingNotification(__local_hRecipient, (Guid*)_, Flags), ownsHandle: true);
                }
            }
            finally
            {
                if (hRecipient_addRef)
                {
                    hRecipient.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// Follows the same shape as the power-setting registration without a GUID. A null
        /// recipient throws, and the result goes into the same owning wrapper type.
        /// </summary>
        public static UnregisterPowerSettingNotificationSafeHandle RegisterSuspendResumeNotification(SafeHandle hRecipient, REGISTER_NOTIFICATION_FLAGS Flags)
        {
            var hRecipient_addRef = false;
            try
            {
                HANDLE __local_hRecipient;
                if (hRecipient is object)
                {
                    hRecipient.DangerousAddRef(ref hRecipient_addRef);
                    __local_hRecipient = (HANDLE)hRecipient.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(hRecipient));
                }

                return new UnregisterPowerSettingNotificationSafeHandle((IntPtr)RegisterSuspendResumeNotification(__local_hRecipient, Flags), ownsHandle: true);
            }
            finally
            {
                if (hRecipient_addRef)
                {
                    hRecipient.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// The caller's wrapper is only borrowed: after AddRef its raw value is cast to
        /// HPOWERNOTIFY for the unregister call, and this method neither disposes the wrapper nor
        /// marks it invalid.
        /// </summary>
        public static BOOL UnregisterSuspendResumeNotification(SafeHandle Handle)
        {
            var Handle_addRef = false;
            try
            {
                HPOWERNOTIFY __local_Handle;
                if (Handle is object)
                {
                    Handle.DangerousAddRef(ref Handle_addRef);
                    __local_Handle = (HPOWERNOTIFY)Handle.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(Handle));
                }

                return UnregisterSuspendResumeNotification(__local_Handle);
            }
            finally
            {
                if (Handle_addRef)
                {
                    Handle.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// Pins both structures for one call. The new settings are read through an in-reference,
        /// and the previous settings are written into the caller's ref variable.
        /// </summary>
        public static unsafe BOOL DdeSetQualityOfService(HWND hwndClient, in SECURITY_QUALITY_OF_SERVICE pqosNew, ref SECURITY_QUALITY_OF_SERVICE pqosPrev)
        {
            fixed (void* __pqosPrev = &pqosPrev) fixed (void* __pqosNew = &pqosNew)
                    return DdeSetQualityOfService(hwndClient, (SECURITY_QUALITY_OF_SERVICE*)__pqosNew, (SECURITY_QUALITY_OF_SERVICE*)__pqosPrev);
        }

        /// <summary>
        /// Both out parameters are pinned so the native call can write the two parts unpacked from
        /// lParam straight into the caller's variables.
        /// </summary>
        public static unsafe BOOL UnpackDDElParam(uint msg, LPARAM lParam, out UIntPtr puiLo, out UIntPtr puiHi)
        {
            fixed (void* __puiHi = &puiHi) fixed (void* __puiLo = &puiLo)
                    return UnpackDDElParam(msg, lParam, (UIntPtr*)__puiLo, (UIntPtr*)__puiHi);
        }
        /// <summary>
        /// Pins the caller's instance identifier so the native call can read and update it in
        /// place. The final native argument, which the managed signature does not expose, is
        /// supplied as 0.
        /// </summary>
        public static unsafe uint DdeInitialize(ref uint pidInst, PFNCALLBACK pfnCallback, DDE_INITIALIZE_COMMAND afCmd)
        {
            fixed (void* __pidInst = &pidInst)
                    return DdeInitialize((uint*)__pidInst, pfnCallback, afCmd, 0);
        }
        /// <summary>
        /// The CONVINFO is passed by reference through a pinned pointer, so the native call fills
        /// the caller's structure in place.
        /// </summary>
        public static unsafe uint DdeQueryConvInfo(HCONV hConv, uint idTransaction, ref CONVINFO pConvInfo)
        {
            fixed (void* __pConvInfo = &pConvInfo)
                    return DdeQueryConvInfo(hConv, idTransaction, (CONVINFO*)__pConvInfo);
        }
        /// <summary>
        /// The span supplies both the source pointer and the byte count, so the count cannot exceed
        /// the buffer, and cbOff is passed through unchanged. An empty span pins to a null pointer
        /// with length 0.
        /// </summary>
        public static unsafe HDDEDATA DdeCreateDataHandle(uint idInst, Span<byte> pSrc, uint cbOff, HSZ hszItem, uint wFmt, uint afCmd)
        {
            fixed (void* __pSrc = &pSrc.GetPinnableReference())
                    return DdeCreateDataHandle(idInst, (byte*)__pSrc, (uint)pSrc.Length, cbOff, hszItem, wFmt, afCmd);
        }
        /// <summary>
        /// Uses the same span-to-pointer-plus-length conversion as DdeCreateDataHandle, applied to
        /// an existing data handle at offset cbOff.
        /// </summary>
        public static unsafe HDDEDATA DdeAddData(HDDEDATA hData, Span<byte> pSrc, uint cbOff)
        {
            fixed (void* __pSrc = &pSrc.GetPinnableReference())
                    return DdeAddData(hData, (byte*)__pSrc, (uint)pSrc.Length, cbOff);
        }
        /// <summary>
        /// The destination span's length becomes the byte limit, whatever the handle holds; a
        /// 64-byte span, for example, sends 64. The return value comes straight from the native
        /// call.
        /// </summary>
        public static unsafe uint DdeGetData(HDDEDATA hData, Span<byte> pDst, uint cbOff)
        {
            fixed (void* __pDst = &pDst.GetPinnableReference())
                    return DdeGetData(hData, (byte*)__pDst, (uint)pDst.Length, cbOff);
        }

        /// <summary>
        /// Pins the string for the call; the code page is passed through unchanged.
        /// </summary>
        public static unsafe HSZ DdeCreateStringHandle(uint idInst, string psz, int iCodePage) { fixed (char* _ = psz) return DdeCreateStringHandle(idInst, (PCWSTR)_, iCodePage); }
        /// <summary>
        /// A null hMem is allowed and becomes a zero handle instead of throwing. The input wrapper
        /// is only referenced for the call, and this method neither disposes it nor changes its
        /// ownership.
        /// </summary>
        public static SafeFileHandle SetClipboardData(uint uFormat, SafeHandle hMem)
        {
            var hMem_addRef = false;
            try
            {
                HANDLE __local_hMem;
                if (hMem is object)
                {
                    hMem.DangerousAddRef(ref hMem_addRef);
                    __local_hMem = (HANDLE)hMem.DangerousGetHandle();
                }
                else
                {
                    // No AddRef happens on this path, so the flag stays false and the finally
                    // block does nothing.
                    __local_hMem = (HANDLE)IntPtr.Zero;
                }
                // The returned wrapper is created with ownsHandle false, because the clipboard
                // owns the handle value the native call returned.
                return new SafeFileHandle((IntPtr)SetClipboardData(uFormat, __local_hMem), ownsHandle: false);
            }
            finally
            {
                if (hMem_addRef)
                {
                    hMem.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// Wraps the clipboard's handle without ownership, so disposing the returned wrapper leaves
        /// that handle open.
        /// </summary>
        public static SafeFileHandle GetClipboardData_SafeHandle(uint uFormat) => new SafeFileHandle((IntPtr)GetClipboardData(uFormat), ownsHandle: false);
        /// <summary>
        /// Pins the format name for the call and returns the native uint unchanged.
        /// </summary>
        public static unsafe uint RegisterClipboardFormat(string lpszFormat) { fixed (char* _ = lpszFormat) return RegisterClipboardFormat((PCWSTR)_); }
        /// <summary>
        /// The span's int length is passed as the number of entries in the priority list. An empty
        /// span passes a null pointer and a count of 0.
        /// </summary>
        public static unsafe int GetPriorityClipboardFormat(Span<uint> paFormatPriorityList)
        {
            fixed (void* __paFormatPriorityList = &paFormatPriorityList.GetPinnableReference())
                    return GetPriorityClipboardFormat((uint*)__paFormatPriorityList, paFormatPriorityList.Length);
        }

        /// <summary>
        /// The length of lpuiFormats becomes the buffer capacity, and pcFormatsOut receives the
        /// count the call writes. Both are pinned for the call's duration.
        /// </summary>
        public static unsafe BOOL GetUpdatedClipboardFormats(Span<uint> lpuiFormats, out uint pcFormatsOut)
        {
            fixed (void* __pcFormatsOut = &pcFormatsOut) fixed (void* __lpuiFormats = &lpuiFormats.GetPinnableReference())
                    return GetUpdatedClipboardFormats((uint*)__lpuiFormats, (uint)lpuiFormats.Length, (uint*)__pcFormatsOut);
        }

        /// <summary>
        /// A null reason string pins to a null pointer, which is passed on as is.
        /// </summary>
        public static unsafe BOOL ShutdownBlockReasonCreate(HWND hWnd, string pwszReason)
        {
            fixed (char* _ = pwszReason)
                    return ShutdownBlockReasonCreate(hWnd, (PCWSTR)_);
        }

        /// <summary>
        /// Unlike the other string wrappers, this one takes the buffer as a raw PWSTR supplied by
        /// the caller. Only the character count is pinned, so the call can read the capacity and
        /// write a count back through it.
        /// </summary>
        public static unsafe BOOL ShutdownBlockReasonQuery(HWND hWnd, PWSTR pwszBuff, ref uint pcchBuff)
        {
            fixed (void* __pcchBuff = &pcchBuff)
                    return ShutdownBlockReasonQuery(hWnd, pwszBuff, (uint*)__pcchBuff);
        }

        /// <summary>
        /// Pins the desktop name and wraps the result with ownsHandle true, so disposing the
        /// wrapper runs its release on the opened desktop handle.
        /// </summary>
        public static unsafe CloseDesktopSafeHandle OpenDesktop(string lpszDesktop, DESKTOP_CONTROL_FLAGS dwFlags, BOOL fInherit, uint dwDesiredAccess) { fixed (char* _ = lpszDesktop) return new CloseDesktopSafeHandle((IntPtr)OpenDesktop((PCWSTR)_, dwFlags, fInherit, dwDesiredAccess), ownsHandle: true); }
        /// <summary>
        /// Takes ownership of the returned desktop handle, in contrast to
        /// GetThreadDesktop_SafeHandle below, which does not.
        /// </summary>
        public static CloseDesktopSafeHandle OpenInputDesktop_SafeHandle(DESKTOP_CONTROL_FLAGS dwFlags, BOOL fInherit, DESKTOP_ACCESS_FLAGS dwDesiredAccess) => new CloseDesktopSafeHandle((IntPtr)OpenInputDesktop(dwFlags, fInherit, dwDesiredAccess), ownsHandle: true);
        /// <summary>
        /// A null window-station wrapper becomes a zero handle instead of throwing, and the
        /// callback and lParam pass through untouched. The station reference is held for the whole
        /// native call, including any callbacks it makes.
        /// </summary>
        public static BOOL EnumDesktops(SafeHandle hwinsta, DESKTOPENUMPROCW lpEnumFunc, LPARAM lParam)
        {
            var hwinsta_addRef = false;
            try
            {
                HWINSTA __local_hwinsta;
                if (hwinsta is object)
                {
                    hwinsta.DangerousAddRef(ref hwinsta_addRef);
                    __local_hwinsta = (HWINSTA)hwinsta.DangerousGetHandle();
                }
                else
                {
                    __local_hwinsta = (HWINSTA)IntPtr.Zero;
                }
                return EnumDesktops(__local_hwinsta, lpEnumFunc, lParam);
            }
            finally
            {
                if (hwinsta_addRef)
                {
                    hwinsta.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// Follows the same null-to-zero rule as EnumDesktops, for a desktop handle. The reference
        /// lasts until the enumeration returns.
        /// </summary>
        public static BOOL EnumDesktopWindows(SafeHandle hDesktop, WNDENUMPROC lpfn, LPARAM lParam)
        {
            var hDesktop_addRef = false;
            try
            {
                HDESK __local_hDesktop;
                if (hDesktop is object)
                {
                    hDesktop.DangerousAddRef(ref hDesktop_addRef);
                    __local_hDesktop = (HDESK)hDesktop.DangerousGetHandle();
                }
                else
                {
                    __local_hDesktop = (HDESK)IntPtr.Zero;
                }
                return EnumDesktopWindows(__local_hDesktop, lpfn, lParam);
            }
            finally
            {
                if (hDesktop_addRef)
                {
                    hDesktop.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// Requires a desktop wrapper, and null throws ArgumentNullException before any native
        /// call.
        /// </summary>
        public static BOOL SwitchDesktop(SafeHandle hDesktop)
        {
            var hDesktop_addRef = false;
            try
            {
                HDESK __local_hDesktop;
                if (hDesktop is object)
                {
                    hDesktop.DangerousAddRef(ref hDesktop_addRef);
                    __local_hDesktop = (HDESK)hDesktop.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(hDesktop));
                }

                return SwitchDesktop(__local_hDesktop);
            }
            finally
            {
                if (hDesktop_addRef)
                {
                    hDesktop.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// Uses the same borrowing pattern as SwitchDesktop, and the wrapper remains the caller's
        /// after the call returns.
        /// </summary>
        public static BOOL SetThreadDesktop(SafeHandle hDesktop)
        {
            var hDesktop_addRef = false;
            try
            {
                HDESK __local_hDesktop;
                if (hDesktop is object)
                {
                    hDesktop.DangerousAddRef(ref hDesktop_addRef);
                    __local_hDesktop = (HDESK)hDesktop.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(hDesktop));
                }

                return SetThreadDesktop(__local_hDesktop);
            }
            finally
            {
                if (hDesktop_addRef)
                {
                    hDesktop.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// ownsHandle false means disposing the wrapper leaves the handle returned for the thread open.
        /// </summary>
        public static CloseDesktopSafeHandle GetThreadDesktop_SafeHandle(uint dwThreadId) => new CloseDesktopSafeHandle((IntPtr)GetThreadDesktop(dwThreadId), ownsHandle: false);
        /// <summary>
        /// Pins the station name and returns an owning wrapper, unlike
        /// GetProcessWindowStation_SafeHandle.
        /// </summary>
        public static unsafe CloseWindowStationSafeHandle OpenWindowStation(string lpszWinSta, BOOL fInherit, uint dwDesiredAccess) { fixed (char* _ = lpszWinSta) return new CloseWindowStationSafeHandle((IntPtr)OpenWindowStation((PCWSTR)_, fInherit, dwDesiredAccess), ownsHandle: true); }
        /// <summary>
        /// Null throws, and the reference on hWinSta is held only for the duration of the native
        /// call.
        /// </summary>
        public static BOOL SetProcessWindowStation(SafeHandle hWinSta)
        {
            var hWinSta_addRef = false;
            try
            {
                HWINSTA __local_hWinSta;
                if (hWinSta is object)
                {
                    hWinSta.DangerousAddRef(ref hWinSta_addRef);
                    __local_hWinSta = (HWINSTA)hWinSta.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(hWinSta));
                }

                return SetProcessWindowStation(__local_hWinSta);
            }
            finally
            {
                if (hWinSta_addRef)
                {
                    hWinSta.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// The wrapper does not take ownership, with ownsHandle false, of the handle returned for the
        /// process's station.
        /// </summary>
        public static CloseWindowStationSafeHandle GetProcessWindowStation_SafeHandle() => new CloseWindowStationSafeHandle((IntPtr)GetProcessWindowStation(), ownsHandle: false);
        /// <summary>
        /// Only the handle is converted. pvInfo and lpnLengthNeeded are raw pointers the caller
        /// must keep valid, and nLength is passed as given, so matching it to the buffer at pvInfo
        /// is the caller's job.
        /// </summary>
        public static unsafe BOOL GetUserObjectInformation(SafeHandle hObj, USER_OBJECT_INFORMATION_INDEX nIndex, void* pvInfo, uint nLength, uint* lpnLengthNeeded)
        {
            var hObj_addRef = false;
            try
            {
                HANDLE __local_hObj;
                if (hObj is object)
                {
                    hObj.DangerousAddRef(ref hObj_addRef);
                    __local_hObj = (HANDLE)hObj.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(hObj));
                }

                return GetUserObjectInformation(__local_hObj, nIndex, pvInfo, nLength, lpnLengthNeeded);
            }
            finally
            {
                if (hObj_addRef)
                {
                    hObj.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// Borrows the handle the same way as GetUserObjectInformation. nIndex is a plain int here,
        /// and the buffer and its length are passed unchecked.
        /// </summary>
        public static unsafe BOOL SetUserObjectInformation(SafeHandle hObj, int nIndex, void* pvInfo, uint nLength)
        {
            var hObj_addRef = false;
            try
            {
                HANDLE __local_hObj;
                if (hObj is object)
                {
                    hObj.DangerousAddRef(ref hObj_addRef);
                    __local_hObj = (HANDLE)hObj.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(hObj));
                }

                return SetUserObjectInformation(__local_hObj, nIndex, pvInfo, nLength);
            }
            finally
            {
                if (hObj_addRef)
                {
                    hObj.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// The reference is held for the whole wait, so another thread cannot close the process
        /// handle while the native call blocks for up to dwMilliseconds.
        /// </summary>
        public static uint WaitForInputIdle(SafeHandle hProcess, uint dwMilliseconds)
        {
            var hProcess_addRef = false;
            try
            {
                HANDLE __local_hProcess;
                if (hProcess is object)
                {
                    hProcess.DangerousAddRef(ref hProcess_addRef);
                    __local_hProcess = (HANDLE)hProcess.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(hProcess));
                }

                return WaitForInputIdle(__local_hProcess, dwMilliseconds);
            }
            finally
            {
                if (hProcess_addRef)
                {
                    hProcess.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// Null throws, and the native count is returned as is.
        /// </summary>
        public static uint GetGuiResources(SafeHandle hProcess, GET_GUI_RESOURCES_FLAGS uiFlags)
        {
            var hProcess_addRef = false;
            try
            {
                HANDLE __local_hProcess;
                if (hProcess is object)
                {
                    hProcess.DangerousAddRef(ref hProcess_addRef);
                    __local_hProcess = (HANDLE)hProcess.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(hProcess));
                }

                return GetGuiResources(__local_hProcess, uiFlags);
            }
            finally
            {
                if (hProcess_addRef)
                {
                    hProcess.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// Borrows the process handle for one call; null throws before the call.
        /// </summary>
        public static BOOL IsImmersiveProcess(SafeHandle hProcess)
        {
            var hProcess_addRef = false;
            try
            {
                HANDLE __local_hProcess;
                if (hProcess is object)
                {
                    hProcess.DangerousAddRef(ref hProcess_addRef);
                    __local_hProcess = (HANDLE)hProcess.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(hProcess));
                }

                return IsImmersiveProcess(__local_hProcess);
            }
            finally
            {
                if (hProcess_addRef)
                {
                    hProcess.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// Pins the caller's IMEPROA so the native call can read or fill it in place; the W variant
        /// below does the same for IMEPROW.
        /// </summary>
        public static unsafe BOOL IMPGetIMEA(HWND param0, ref IMEPROA param1)
        {
            fixed (void* __param1 = &param1)
                    return IMPGetIMEA(param0, (IMEPROA*)__param1);
        }

        public static unsafe BOOL IMPGetIMEW(HWND param0, ref IMEPROW param1)
        {
            fixed (void* __param1 = &param1)
                    return IMPGetIMEW(param0, (IMEPROW*)__param1);
        }
        /// <summary>
        /// Takes only the structure, pinned for the call, with no window handle.
        /// </summary>
        public static unsafe BOOL IMPQueryIMEA(ref IMEPROA param0)
        {
            fixed (void* __param0 = &param0)
                    return IMPQueryIMEA((IMEPROA*)__param0);
        }

        public static unsafe BOOL IMPQueryIMEW(ref IMEPROW param0)
        {
            fixed (void* __param0 = &param0)
                    return IMPQueryIMEW((IMEPROW*)__param0);
        }

        /// <summary>
        /// Uses the same in-place pinning as IMPGetIMEA, passing the window handle through
        /// unchanged.
        /// </summary>
        public static unsafe BOOL IMPSetIMEA(HWND param0, ref IMEPROA param1)
        {
            fixed (void* __param1 = &param1)
                    return IMPSetIMEA(param0, (IMEPROA*)__param1);
        }

        public static unsafe BOOL IMPSetIMEW(HWND param0, ref IMEPROW param1)
        {
            fixed (void* __param1 = &param1)
                    return IMPSetIMEW(param0, (IMEPROW*)__param1);
        }

        /// <summary>
        /// All three structures are pinned in one statement. The two in-parameters are passed as
        /// pointers the native code reads, and the out parameter receives the evaluation.
        /// </summary>
        public static unsafe BOOL EvaluateProximityToRect(in RECT controlBoundingBox, in TOUCH_HIT_TESTING_INPUT pHitTestingInput, out TOUCH_HIT_TESTING_PROXIMITY_EVALUATION pProximityEval)
        {
            fixed (void* __pProximityEval = &pProximityEval) fixed (void* __pHitTestingInput = &pHitTestingInput) fixed (void* __controlBoundingBox = &controlBoundingBox)
                    return EvaluateProximityToRect((RECT*)__controlBoundingBox, (TOUCH_HIT_TESTING_INPUT*)__pHitTestingInput, (TOUCH_HIT_TESTING_PROXIMITY_EVALUATION*)__pProximityEval);
        }
        /// <summary>
        /// The polygon span provides both the point count, cast to uint, and a pointer to its first
        /// element, with System.Drawing.Point as the element type of the native array.
        /// </summary>
        public static unsafe BOOL EvaluateProximityToPolygon(ReadOnlySpan<global::System.Drawing.Point> controlPolygon, in TOUCH_HIT_TESTING_INPUT pHitTestingInput, out TOUCH_HIT_TESTING_PROXIMITY_EVALUATION pProximityEval)
        {
            fixed (void* __pProximityEval = &pProximityEval) fixed (void* __pHitTestingInput = &pHitTestingInput) fixed (void* __controlPolygon = &controlPolygon.GetPinnableReference())
                    return EvaluateProximityToPolygon((uint)controlPolygon.Length, (global::System.Drawing.Point*)__controlPolygon, (TOUCH_HIT_TESTING_INPUT*)__pHitTestingInput, (TOUCH_HIT_TESTING_PROXIMITY_EVALUATION*)__pProximityEval);
        }
        /// <summary>
        /// Both inputs are read-only in-references pinned for the call, and the packed result is
        /// returned as an LRESULT.
        /// </summary>
        public static unsafe LRESULT PackTouchHitTestingProximityEvaluation(in TOUCH_HIT_TESTING_INPUT pHitTestingInput, in TOUCH_HIT_TESTING_PROXIMITY_EVALUATION pProximityEval)
        {
            fixed (void* __pProximityEval = &pProximityEval) fixed (void* __pHitTestingInput = &pHitTestingInput)
                    return PackTouchHitTestingProximityEvaluation((TOUCH_HIT_TESTING_INPUT*)__pHitTestingInput, (TOUCH_HIT_TESTING_PROXIMITY_EVALUATION*)__pProximityEval);
        }
        /// <summary>
        /// Only pSize is pinned and config stays a raw pointer, so the buffer at config must be at
        /// least the size the caller puts in pSize.
        /// </summary>
        public static unsafe BOOL GetWindowFeedbackSetting(HWND hwnd, FEEDBACK_TYPE feedback, uint dwFlags, ref uint pSize, void* config)
        {
            fixed (void* __pSize = &pSize)
                    return GetWindowFeedbackSetting(hwnd, feedback, dwFlags, (uint*)__pSize, config);
        }

        /// <summary>
        /// The path buffer must hold a '\0'. The native call may rewrite it, and afterwards the
        /// caller's span is narrowed to the length read from the same buffer.
        /// </summary>
        public static unsafe int DlgDirList(HWND hDlg, ref Span<char> lpPathSpec, int nIDListBox, int nIDStaticPath, DLG_DIR_LIST_FILE_TYPE uFileType)
        {
            // A span that compares equal to null skips the check. Any other span with no '\0'
            // anywhere, such as a five-character span with no terminator, throws ArgumentException
            // before pinning.
            if (lpPathSpec != null && lpPathSpec.LastIndexOf('\0') == -1)
            {
                throw new ArgumentException("Required null terminator missing.", nameof(lpPathSpec));
            }

            fixed (char* pLpPathSpec = &lpPathSpec.GetPinnableReference())
            {
                PWSTR __local_lpPathSpec = (PWSTR)pLpPathSpec;
                int __result = DlgDirList(hDlg, __local_lpPathSpec, nIDListBox, nIDStaticPath, uFileType);
                // Reassigns the ref span to a prefix of itself, with the length read after the
                // native call, so later reads see only that many characters; the memory itself is
                // unchanged.
                lpPathSpec = lpPathSpec.Slice(0, __local_lpPathSpec.Length);
                return __result;
            }
        }
        /// <summary>
        /// Applies the same terminator check and post-call trimming as DlgDirList, for a combo box.
        /// </summary>
        public static unsafe int DlgDirListComboBox(HWND hDlg, ref Span<char> lpPathSpec, int nIDComboBox, int nIDStaticPath, DLG_DIR_LIST_FILE_TYPE uFiletype)
        {
            if (lpPathSpec != null && lpPathSpec.LastIndexOf('\0') == -1)
            {
                throw new ArgumentException("Required null terminator missing.", nameof(lpPathSpec));
            }

            fixed (char* pLpPathSpec = &lpPathSpec.GetPinnableReference())
            {
                PWSTR __local_lpPathSpec = (PWSTR)pLpPathSpec;
                int __result = DlgDirListComboBox(hDlg, __local_lpPathSpec, nIDComboBox, nIDStaticPath, uFiletype);
                lpPathSpec = lpPathSpec.Slice(0, __local_lpPathSpec.Length);
                return __result;
            }
        }

        /// <summary>
        /// SCROLLINFO is read through an in-reference pinned for the call, and the int result is
        /// returned unchanged.
        /// </summary>
        public static unsafe int SetScrollInfo(HWND hwnd, SCROLLBAR_CONSTANTS nBar, in SCROLLINFO lpsi, BOOL redraw)
        {
            fixed (void* __lpsi = &lpsi)
                    return SetScrollInfo(hwnd, nBar, (SCROLLINFO*)__lpsi, redraw);
        }

        /// <summary>
        /// Fills the caller's COMBOBOXINFO in place through a pinned pointer.
        /// </summary>
        public static unsafe BOOL GetComboBoxInfo(HWND hwndCombo, ref COMBOBOXINFO pcbi)
        {
            fixed (void* __pcbi = &pcbi)
                    return GetComboBoxInfo(hwndCombo, (COMBOBOXINFO*)__pcbi);
        }

        /// <summary>
        /// Adjusts the rectangle in place: the native call reads and writes the caller's RECT
        /// through the pinned pointer.
        /// </summary>
        public static unsafe BOOL AdjustWindowRectExForDpi(ref RECT lpRect, WINDOW_STYLE dwStyle, BOOL bMenu, WINDOW_EX_STYLE dwExStyle, uint dpi)
        {
            fixed (void* __lpRect = &lpRect)
                    return AdjustWindowRectExForDpi((RECT*)__lpRect, dwStyle, bMenu, dwExStyle, dpi);
        }
        /// <summary>
        /// Converts the caller's point in place for hWnd; the method below is the reverse
        /// conversion with the same pinning.
        /// </summary>
        public static unsafe BOOL LogicalToPhysicalPointForPerMonitorDPI(HWND hWnd, ref global::System.Drawing.Point lpPoint)
        {
            fixed (void* __lpPoint = &lpPoint)
                    return LogicalToPhysicalPointForPerMonitorDPI(hWnd, (global::System.Drawing.Point*)__lpPoint);
        }
        public static unsafe BOOL PhysicalToLogicalPointForPerMonitorDPI(HWND hWnd, ref global::System.Drawing.Point lpPoint)
        {
            fixed (void* __lpPoint = &lpPoint)
                    return PhysicalToLogicalPointForPerMonitorDPI(hWnd, (global::System.Drawing.Point*)__lpPoint);
        }
        /// <summary>
        /// Null throws, and the DPI value is returned as the native call gives it.
        /// </summary>
        public static uint GetSystemDpiForProcess(SafeHandle hProcess)
        {
            var hProcess_addRef = false;
            try
            {
                HANDLE __local_hProcess;
                if (hProcess is object)
                {
                    hProcess.DangerousAddRef(ref hProcess_addRef);
                    __local_hProcess = (HANDLE)hProcess.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(hProcess));
                }

                return GetSystemDpiForProcess(__local_hProcess);
            }
            finally
            {
                if (hProcess_addRef)
                {
                    hProcess.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// The returned DPI_AWARENESS_CONTEXT is passed back as a plain value, not wrapped in a
        /// SafeHandle.
        /// </summary>
        public static DPI_AWARENESS_CONTEXT GetDpiAwarenessContextForProcess(SafeHandle hProcess)
        {
            var hProcess_addRef = false;
            try
            {
                HANDLE __local_hProcess;
                if (hProcess is object)
                {
                    hProcess.DangerousAddRef(ref hProcess_addRef);
                    __local_hProcess = (HANDLE)hProcess.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(hProcess));
                }

                return GetDpiAwarenessContextForProcess(__local_hProcess);
            }
            finally
            {
                if (hProcess_addRef)
                {
                    hProcess.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// The menu wrapper is referenced for the call, and param1 passes through unchanged; a null
        /// wrapper throws.
        /// </summary>
        public static BOOL SetMenuContextHelpId(SafeHandle param0, uint param1)
        {
            var param0_addRef = false;
            try
            {
                HMENU __local_param0;
                if (param0 is object)
                {
                    param0.DangerousAddRef(ref param0_addRef);
                    __local_param0 = (HMENU)param0.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(param0));
                }

                return SetMenuContextHelpId(__local_param0, param1);
            }
            finally
            {
                if (param0_addRef)
                {
                    param0.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// Borrows the menu handle the same way, returning the native uint as is.
        /// </summary>
        public static uint GetMenuContextHelpId(SafeHandle param0)
        {
            var param0_addRef = false;
            try
            {
                HMENU __local_param0;
                if (param0 is object)
                {
                    param0.DangerousAddRef(ref param0_addRef);
                    __local_param0 = (HMENU)param0.DangerousGetHandle();
                }
                else
                {
                    throw new ArgumentNullException(nameof(param0));
                }

                return GetMenuContextHelpId(__local_param0);
            }
            finally
            {
                if (param0_addRef)
                {
                    param0.DangerousRelease();
                }
            }
        }
        /// <summary>
        /// Pins the help file string, and dwData is passed through as UIntPtr.
        /// </summary>
        public static unsafe BOOL WinHelp(HWND hWndMain, string lpszHelp, uint uCommand, UIntPtr dwData) { fixed (char* _ = lpszHelp) return WinHelp(hWndMain, (PCWSTR)_, uCommand, dwData); }

        /// <summary>
        /// A null module wrapper becomes a zero module handle. The hook handle is wrapped with
        /// ownsHandle true, and only the module's reference is dropped in finally, so the hook's
        /// lifetime follows the returned wrapper.
        /// </summary>
        public static UnhookWinEventSafeHandle SetWinEventHook(uint eventMin, uint eventMax, SafeHandle hmodWinEventProc, WINEVENTPROC pfnWinEventProc, uint idProcess, uint idThread, uint dwFlags)
        {
            var hmodWinEventProc_addRef = false;
            try
            {
                HMODULE __local_hmodWinEventProc;
                if (hmodWinEventProc is object)
                {
                    hmodWinEventProc.DangerousAddRef(ref hmodWinEventProc_addRef);
                    __local_hmodWinEventProc = (HMODULE)hmodWinEventProc.DangerousGetHandle();
                }
                else
                {
                    __local_hmodWinEventProc = (HMODULE)IntPtr.Zero;
                }
                return new UnhookWinEventSafeHandle((IntPtr)SetWinEventHook(eventMin, eventMax, __local_hmodWinEventProc, pfnWinEventProc, idProcess, idThread, dwFlags), ownsHandle: true);
            }
            finally
            {
                if (hmodWinEventProc_addRef)
                {
                    hmodWinEventProc.DangerousRelease();
                }
            }
        }
    }
}

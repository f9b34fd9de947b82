/*
 * Adapts managed arguments to the pointer- and handle-based Win32 input, touch, pointer, messaging
 * and window-class calls declared elsewhere on this partial class, and forwards each call to the
 * same-named overload that takes raw pointers. Each method pins the `ref`, `out` and `in` values,
 * spans and strings it receives with `fixed`, so the garbage collector cannot move them while
 * native code holds their addresses. Spans supply both a pointer and an element count. SafeHandle
 * arguments get their reference count raised before the call and lowered in a `finally` block. The
 * keyboard-state overloads reject buffers shorter than 256 bytes before any native call, and the
 * methods shown keep no state of their own.
 */
using System;

namespace Windows.Win32
{
    public static partial class Api
    {
        /// <inheritdoc cref="GetRawInputData(HRAWINPUT, RAW_INPUT_DATA_COMMAND_FLAGS, void*, uint*, uint)" />
        public static unsafe uint GetRawInputData(
            Windows.Win32.UI.Input.HRAWINPUT hRawInput,
            Windows.Win32.UI.Input.RAW_INPUT_DATA_COMMAND_FLAGS uiCommand,
            void* pData,
            ref uint pcbSize,
            uint cbSizeHeader)
        {
            // Pins the caller's size variable so its address stays valid for the native call. The
            // native side may write a new byte count through it, and the `ref` makes that update
            // visible to the caller.
            fixed (uint* pcbSize_ptr = &pcbSize)
            {
                // The pointer is only valid inside this `fixed` block, so the forwarding call and
                // its return must happen here and not after the block ends.
                return GetRawInputData(hRawInput, uiCommand, pData, pcbSize_ptr, cbSizeHeader);
            }
        }

        /// <inheritdoc cref="GetRawInputDeviceInfo(HANDLE, RAW_INPUT_DEVICE_INFO_COMMAND, void*, uint*)" />
        public static unsafe uint GetRawInputDeviceInfo(
            global::System.Runtime.InteropServices.SafeHandle hDevice,
            Windows.Win32.UI.Input.RAW_INPUT_DEVICE_INFO_COMMAND uiCommand,
            void* pData,
            ref uint pcbSize)
        {
            // Records whether `DangerousAddRef` took a reference. It starts false so that the
            // `finally` block releases nothing when an exception occurs before or during the
            // add-ref.
            bool hDevice_addRef = false;
            try
            {
                fixed (uint* pcbSize_ptr = &pcbSize)
                {
                    Windows.Win32.Foundation.HANDLE hDevice_handle;
                    // A null SafeHandle is allowed here and becomes the default (zero) HANDLE. The
                    // pointer-device overloads further down throw instead.
                    if (hDevice is object)
                    {
                        // Raising the reference count keeps the handle from being closed by
                        // another thread while native code uses its raw value. If the handle is
                        // already closed, this throws and the flag stays false.
                        hDevice.DangerousAddRef(ref hDevice_addRef);
                        // Reads the raw value only after the reference is held, so the value
                        // cannot be invalidated before the native call finishes.
                        hDevice_handle = (Windows.Win32.Foundation.HANDLE)hDevice.DangerousGetHandle();
                    }
                    else
                    {
                        hDevice_handle = default;
                    }

                    // The return sits inside both `fixed` and `try`, so the native call finishes
                    // before the pin is dropped and before `finally` releases the handle.
                    return GetRawInputDeviceInfo(hDevice_handle, uiCommand, pData, pcbSize_ptr);
                }
            }
            finally
            {
                // Releases only when an add-ref actually happened, which keeps every
                // `DangerousAddRef` paired with exactly one `DangerousRelease`.
                if (hDevice_addRef)
                {
                    hDevice.DangerousRelease();
                }
            }
        }

        /// <inheritdoc cref="GetRawInputBuffer(RAWINPUT*, uint*, uint)" />
        public static unsafe uint GetRawInputBuffer(Windows.Win32.UI.Input.RAWINPUT* pData, ref uint pcbSize, uint cbSizeHeader)
        {
            // Same pinning as the single-packet overload. The caller's size variable carries a
            // byte count in and may carry an updated one back.
            fixed (uint* pcbSize_ptr = &pcbSize)
            {
                return GetRawInputBuffer(pData, pcbSize_ptr, cbSizeHeader);
            }
        }

        /// <inheritdoc cref="RegisterRawInputDevices(RAWINPUTDEVICE*, uint, uint)" />
        public static unsafe Windows.Win32.Foundation.BOOL RegisterRawInputDevices(Span<Windows.Win32.UI.Input.RAWINPUTDEVICE> pRawInputDevices, uint cbSize)
        {
            // Pins the span's first element. For an empty span, `GetPinnableReference` yields a
            // null reference, so the pointer is null and the count passed below is 0.
            fixed (Windows.Win32.UI.Input.RAWINPUTDEVICE* pRawInputDevices_ptr = &pRawInputDevices.GetPinnableReference())
            {
                // The element count comes from the span length; for example, a span of 2 devices
                // passes 2. The per-element structure size is passed separately through `cbSize`
                // and is not checked here.
                return RegisterRawInputDevices(pRawInputDevices_ptr, (uint)pRawInputDevices.Length, cbSize);
            }
        }

        /// <inheritdoc cref="GetRegisteredRawInputDevices(RAWINPUTDEVICE*, uint*, uint)" />
        public static unsafe uint GetRegisteredRawInputDevices(Windows.Win32.UI.Input.RAWINPUTDEVICE* pRawInputDevices, ref uint puiNumDevices, uint cbSize)
        {
            // The device count goes in and out through this pinned variable, while the device
            // buffer is passed as the caller's raw pointer unchanged.
            fixed (uint* puiNumDevices_ptr = &puiNumDevices)
            {
                return GetRegisteredRawInputDevices(pRawInputDevices, puiNumDevices_ptr, cbSize);
            }
        }

        /// <inheritdoc cref="GetRawInputDeviceList(RAWINPUTDEVICELIST*, uint*, uint)" />
        public static unsafe uint GetRawInputDeviceList(Windows.Win32.UI.Input.RAWINPUTDEVICELIST* pRawInputDeviceList, ref uint puiNumDevices, uint cbSize)
        {
            // Same count-in/count-out pinning as above, this time for the device list buffer the
            // caller supplies as a raw pointer.
            fixed (uint* puiNumDevices_ptr = &puiNumDevices)
            {
                return GetRawInputDeviceList(pRawInputDeviceList, puiNumDevices_ptr, cbSize);
            }
        }

        /// <inheritdoc cref="GetCurrentInputMessageSource(INPUT_MESSAGE_SOURCE*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetCurrentInputMessageSource(out Windows.Win32.UI.Input.INPUT_MESSAGE_SOURCE inputMessageSource)
        {
            // Pins the `out` structure so the native side can fill it in place. The caller's
            // variable then holds whatever the native call wrote.
            fixed (Windows.Win32.UI.Input.INPUT_MESSAGE_SOURCE* inputMessageSource_ptr = &inputMessageSource)
            {
                return GetCurrentInputMessageSource(inputMessageSource_ptr);
            }
        }

        /// <inheritdoc cref="GetCIMSSM(INPUT_MESSAGE_SOURCE*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetCIMSSM(out Windows.Win32.UI.Input.INPUT_MESSAGE_SOURCE inputMessageSource)
        {
            // Identical in shape to `GetCurrentInputMessageSource`: one `out` structure is pinned
            // and its address forwarded.
            fixed (Windows.Win32.UI.Input.INPUT_MESSAGE_SOURCE* inputMessageSource_ptr = &inputMessageSource)
            {
                return GetCIMSSM(inputMessageSource_ptr);
            }
        }

        /// <inheritdoc cref="LoadKeyboardLayout(string, ACTIVATE_KEYBOARD_LAYOUT_FLAGS)" />
        public static unsafe Windows.Win32.UI.TextServices.HKL LoadKeyboardLayout(string pwszKLID, Windows.Win32.UI.Input.KeyboardAndMouse.ACTIVATE_KEYBOARD_LAYOUT_FLAGS Flags)
        {
            // Pinning a string yields a pointer to its first character, and a null string yields a
            // null pointer. .NET strings keep a terminating null character after their contents,
            // so the PCWSTR sees a properly ended string.
            fixed (char* pwszKLID_ptr = pwszKLID)
            {
                return LoadKeyboardLayout((Windows.Win32.Foundation.PCWSTR)pwszKLID_ptr, Flags);
            }
        }

        /// <inheritdoc cref="ToUnicodeEx(uint, uint, byte*, PWSTR, int, uint, HKL)" />
        public static unsafe int ToUnicodeEx(uint wVirtKey, uint wScanCode, ReadOnlySpan<byte> lpKeyState, Windows.Win32.Foundation.PWSTR pwszBuff, int cchBuff, uint wFlags, Windows.Win32.UI.TextServices.HKL dwhkl)
        {
            // The key-state span is pinned before the length check below. Pinning an empty span
            // gives a null pointer, but that case is rejected by the check before any native call.
            fixed (byte* lpKeyState_ptr = &lpKeyState.GetPinnableReference())
            {
                // The native call takes a fixed 256-entry table, one byte per virtual-key code. A
                // span of 255 bytes throws `ArgumentException` here and no native call is made; a
                // span longer than 256 is accepted.
                if (lpKeyState.Length < 256)
                {
                    throw new ArgumentException();
                }

                // Only the pointer is forwarded, so the native side sees just the first 256 bytes
                // it expects.
                return ToUnicodeEx(wVirtKey, wScanCode, lpKeyState_ptr, pwszBuff, cchBuff, wFlags, dwhkl);
            }
        }

        /// <inheritdoc cref="GetKeyboardLayoutList(int, HKL*)" />
        public static unsafe int GetKeyboardLayoutList(Span<Windows.Win32.UI.TextServices.HKL> lpList)
        {
            // The span length serves as the list capacity; for example, an 8-element span passes
            // 8. An empty span sends 0 with a null pointer.
            fixed (Windows.Win32.UI.TextServices.HKL* lpList_ptr = &lpList.GetPinnableReference())
            {
                return GetKeyboardLayoutList(lpList.Length, lpList_ptr);
            }
        }

        /// <inheritdoc cref="GetMouseMovePointsEx(uint, MOUSEMOVEPOINT*, MOUSEMOVEPOINT*, int, GET_MOUSE_MOVE_POINTS_EX_RESOLUTION)" />
        public static unsafe int GetMouseMovePointsEx(uint cbSize, in Windows.Win32.UI.Input.KeyboardAndMouse.MOUSEMOVEPOINT lppt, Span<Windows.Win32.UI.Input.KeyboardAndMouse.MOUSEMOVEPOINT> lpptBuf, Windows.Win32.UI.Input.KeyboardAndMouse.GET_MOUSE_MOVE_POINTS_EX_RESOLUTION resolution)
        {
            // Pins two things: the output buffer span and the single input point passed by `in`.
            // Because `in` passes by reference, the address points at the caller's own structure.
            fixed (Windows.Win32.UI.Input.KeyboardAndMouse.MOUSEMOVEPOINT* lpptBuf_ptr = &lpptBuf.GetPinnableReference())
            fixed (Windows.Win32.UI.Input.KeyboardAndMouse.MOUSEMOVEPOINT* lppt_ptr = &lppt)
            {
                // The buffer length becomes the maximum number of points; for example, a
                // 64-element span passes 64. The returned `int` comes straight from the native
                // call.
                return GetMouseMovePointsEx(cbSize, lppt_ptr, lpptBuf_ptr, lpptBuf.Length, resolution);
            }
        }

        /// <inheritdoc cref="TrackMouseEvent(TRACKMOUSEEVENT*)" />
        public static unsafe Windows.Win32.Foundation.BOOL TrackMouseEvent(ref Windows.Win32.UI.Input.KeyboardAndMouse.TRACKMOUSEEVENT lpEventTrack)
        {
            // The structure is passed by `ref`, so the native side reads the caller's values and
            // any fields it writes back land in the caller's variable.
            fixed (Windows.Win32.UI.Input.KeyboardAndMouse.TRACKMOUSEEVENT* lpEventTrack_ptr = &lpEventTrack)
            {
                return TrackMouseEvent(lpEventTrack_ptr);
            }
        }

        /// <inheritdoc cref="GetKeyboardState(byte*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetKeyboardState(Span<byte> lpKeyState)
        {
            // The span is writable because the native call fills the table. It is pinned before
            // validation, as in the other key-state overloads.
            fixed (byte* lpKeyState_ptr = &lpKeyState.GetPinnableReference())
            {
                // The same 256-byte minimum applies: a shorter span throws before the native call,
                // so native code never writes past the end of a short buffer.
                if (lpKeyState.Length < 256)
                {
                    throw new ArgumentException();
                }

                return GetKeyboardState(lpKeyState_ptr);
            }
        }

        /// <inheritdoc cref="SetKeyboardState(byte*)" />
        public static unsafe Windows.Win32.Foundation.BOOL SetKeyboardState(Span<byte> lpKeyState)
        {
            // Pins the caller's key table for the native call, which receives only its address.
            fixed (byte* lpKeyState_ptr = &lpKeyState.GetPinnableReference())
            {
                // The length rule matches the other key-state overloads: anything under 256 bytes
                // throws `ArgumentException` with no native call.
                if (lpKeyState.Length < 256)
                {
                    throw new ArgumentException();
                }

                return SetKeyboardState(lpKeyState_ptr);
            }
        }

        /// <inheritdoc cref="ToAscii(uint, uint, byte*, ushort*, uint)" />
        public static unsafe int ToAscii(uint uVirtKey, uint uScanCode, ReadOnlySpan<byte> lpKeyState, out ushort lpChar, uint uFlags)
        {
            // Pins the `out` character slot and then the key-state table. Both addresses stay
            // valid until the block ends.
            fixed (ushort* lpChar_ptr = &lpChar)
            fixed (byte* lpKeyState_ptr = &lpKeyState.GetPinnableReference())
            {
                // The length is checked after both pins but before the native call. A short table
                // therefore throws without touching native code.
                if (lpKeyState.Length < 256)
                {
                    throw new ArgumentException();
                }

                // `lpChar` is written by the native side through its pinned address, and the `int`
                // result is returned unchanged.
                return ToAscii(uVirtKey, uScanCode, lpKeyState_ptr, lpChar_ptr, uFlags);
            }
        }

        /// <inheritdoc cref="ToAsciiEx(uint, uint, byte*, ushort*, uint, HKL)" />
        public static unsafe int ToAsciiEx(uint uVirtKey, uint uScanCode, ReadOnlySpan<byte> lpKeyState, out ushort lpChar, uint uFlags, Windows.Win32.UI.TextServices.HKL dwhkl)
        {
            // Same two pins as `ToAscii`; the extra keyboard-layout handle is passed by value.
            fixed (ushort* lpChar_ptr = &lpChar)
            fixed (byte* lpKeyState_ptr = &lpKeyState.GetPinnableReference())
            {
                // Same 256-byte check as the other key-state overloads, applied before forwarding.
                if (lpKeyState.Length < 256)
                {
                    throw new ArgumentException();
                }

                return ToAsciiEx(uVirtKey, uScanCode, lpKeyState_ptr, lpChar_ptr, uFlags, dwhkl);
            }
        }

        /// <inheritdoc cref="ToUnicode(uint, uint, byte*, PWSTR, int, uint)" />
        public static unsafe int ToUnicode(uint wVirtKey, uint wScanCode, ReadOnlySpan<byte> lpKeyState, Windows.Win32.Foundation.PWSTR pwszBuff, int cchBuff, uint wFlags)
        {
            // `pwszBuff` is already a raw PWSTR, so only the key table needs pinning; `cchBuff` is
            // passed through as given and not compared with any buffer here.
            fixed (byte* lpKeyState_ptr = &lpKeyState.GetPinnableReference())
            {
                // Short key tables are rejected before the native call, matching every other
                // key-state overload in this class.
                if (lpKeyState.Length < 256)
                {
                    throw new ArgumentException();
                }

                return ToUnicode(wVirtKey, wScanCode, lpKeyState_ptr, pwszBuff, cchBuff, wFlags);
            }
        }

        /// <inheritdoc cref="SendInput(uint, INPUT*, int)" />
        public static unsafe uint SendInput(Span<Windows.Win32.UI.Input.KeyboardAndMouse.INPUT> pInputs, int cbSize)
        {
            // Pins the span of INPUT structures. An empty span gives a null pointer with a count
            // of 0.
            fixed (Windows.Win32.UI.Input.KeyboardAndMouse.INPUT* pInputs_ptr = &pInputs.GetPinnableReference())
            {
                // The count comes from the span length; for example, a key-down and key-up pair
                // gives 2. `cbSize` is the per-structure size and is passed exactly as the caller
                // gave it.
                return SendInput((uint)pInputs.Length, pInputs_ptr, cbSize);
            }
        }

        /// <inheritdoc cref="GetLastInputInfo(LASTINPUTINFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetLastInputInfo(ref Windows.Win32.UI.Input.KeyboardAndMouse.LASTINPUTINFO plii)
        {
            // Passed by `ref`, so the caller's structure is both read by the native call and
            // updated in place.
            fixed (Windows.Win32.UI.Input.KeyboardAndMouse.LASTINPUTINFO* plii_ptr = &plii)
            {
                return GetLastInputInfo(plii_ptr);
            }
        }

        /// <inheritdoc cref="InjectTouchInput(uint, POINTER_TOUCH_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL InjectTouchInput(ReadOnlySpan<Windows.Win32.UI.Input.Pointer.POINTER_TOUCH_INFO> contacts)
        {
            // `ReadOnlySpan` is pinned the same way as `Span`, and the native side receives a
            // pointer to the caller's contacts.
            fixed (Windows.Win32.UI.Input.Pointer.POINTER_TOUCH_INFO* contacts_ptr = &contacts.GetPinnableReference())
            {
                // The contact count is the first argument here, ahead of the pointer, taken from
                // the span length.
                return InjectTouchInput((uint)contacts.Length, contacts_ptr);
            }
        }

        /// <inheritdoc cref="GetPointerType(uint, POINTER_INPUT_TYPE*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerType(uint pointerId, out Windows.Win32.UI.WindowsAndMessaging.POINTER_INPUT_TYPE pointerType)
        {
            // Pins the `out` enum variable so the native call can store the pointer type directly
            // into it.
            fixed (Windows.Win32.UI.WindowsAndMessaging.POINTER_INPUT_TYPE* pointerType_ptr = &pointerType)
            {
                return GetPointerType(pointerId, pointerType_ptr);
            }
        }

        /// <inheritdoc cref="GetPointerCursorId(uint, uint*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerCursorId(uint pointerId, out uint cursorId)
        {
            // Pins the `out` cursor id for the native call to fill.
            fixed (uint* cursorId_ptr = &cursorId)
            {
                return GetPointerCursorId(pointerId, cursorId_ptr);
            }
        }

        /// <inheritdoc cref="GetPointerInfo(uint, POINTER_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerInfo(uint pointerId, out Windows.Win32.UI.Input.Pointer.POINTER_INFO pointerInfo)
        {
            // The `out` structure is pinned and its address forwarded, so the caller's variable
            // receives the filled data.
            fixed (Windows.Win32.UI.Input.Pointer.POINTER_INFO* pointerInfo_ptr = &pointerInfo)
            {
                return GetPointerInfo(pointerId, pointerInfo_ptr);
            }
        }

        /// <inheritdoc cref="GetPointerInfoHistory(uint, uint*, POINTER_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerInfoHistory(uint pointerId, ref uint entriesCount, Windows.Win32.UI.Input.Pointer.POINTER_INFO* pointerInfo)
        {
            // Only the entry count is pinned. The info buffer is the caller's raw pointer, and its
            // capacity must agree with the count the caller passes in.
            fixed (uint* entriesCount_ptr = &entriesCount)
            {
                return GetPointerInfoHistory(pointerId, entriesCount_ptr, pointerInfo);
            }
        }

        /// <inheritdoc cref="GetPointerFrameInfo(uint, uint*, POINTER_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerFrameInfo(uint pointerId, ref uint pointerCount, Windows.Win32.UI.Input.Pointer.POINTER_INFO* pointerInfo)
        {
            // Same pattern with a pointer count. The native side may rewrite it, and the `ref`
            // returns that value to the caller.
            fixed (uint* pointerCount_ptr = &pointerCount)
            {
                return GetPointerFrameInfo(pointerId, pointerCount_ptr, pointerInfo);
            }
        }

        /// <inheritdoc cref="GetPointerFrameInfoHistory(uint, uint*, uint*, POINTER_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerFrameInfoHistory(uint pointerId, ref uint entriesCount, ref uint pointerCount, Windows.Win32.UI.Input.Pointer.POINTER_INFO* pointerInfo)
        {
            // Pins both counts. The pins are declared in the opposite order to the argument list,
            // which has no effect because both stay pinned for the whole block.
            fixed (uint* pointerCount_ptr = &pointerCount)
            fixed (uint* entriesCount_ptr = &entriesCount)
            {
                // Arguments are passed entries first, then pointers. Swapping the two pointers
                // would silently exchange the counts.
                return GetPointerFrameInfoHistory(pointerId, entriesCount_ptr, pointerCount_ptr, pointerInfo);
            }
        }

        /// <inheritdoc cref="GetPointerTouchInfo(uint, POINTER_TOUCH_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerTouchInfo(uint pointerId, out Windows.Win32.UI.Input.Pointer.POINTER_TOUCH_INFO touchInfo)
        {
            // The touch-info structure is pinned as an `out` target for the native call.
            fixed (Windows.Win32.UI.Input.Pointer.POINTER_TOUCH_INFO* touchInfo_ptr = &touchInfo)
            {
                return GetPointerTouchInfo(pointerId, touchInfo_ptr);
            }
        }

        /// <inheritdoc cref="GetPointerTouchInfoHistory(uint, uint*, POINTER_TOUCH_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerTouchInfoHistory(uint pointerId, ref uint entriesCount, Windows.Win32.UI.Input.Pointer.POINTER_TOUCH_INFO* touchInfo)
        {
            // Pins the entry count. The touch-info buffer is the caller's raw pointer.
            fixed (uint* entriesCount_ptr = &entriesCount)
            {
                return GetPointerTouchInfoHistory(pointerId, entriesCount_ptr, touchInfo);
            }
        }

        /// <inheritdoc cref="GetPointerFrameTouchInfo(uint, uint*, POINTER_TOUCH_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerFrameTouchInfo(uint pointerId, ref uint pointerCount, Windows.Win32.UI.Input.Pointer.POINTER_TOUCH_INFO* touchInfo)
        {
            // Pins the pointer count for the frame query, with the buffer passed through as given.
            fixed (uint* pointerCount_ptr = &pointerCount)
            {
                return GetPointerFrameTouchInfo(pointerId, pointerCount_ptr, touchInfo);
            }
        }

        /// <inheritdoc cref="GetPointerFrameTouchInfoHistory(uint, uint*, uint*, POINTER_TOUCH_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerFrameTouchInfoHistory(uint pointerId, ref uint entriesCount, ref uint pointerCount, Windows.Win32.UI.Input.Pointer.POINTER_TOUCH_INFO* touchInfo)
        {
            // Like the pointer-info frame history above, both counts are pinned and forwarded in
            // entries-then-pointers order.
            fixed (uint* pointerCount_ptr = &pointerCount)
            fixed (uint* entriesCount_ptr = &entriesCount)
            {
                return GetPointerFrameTouchInfoHistory(pointerId, entriesCount_ptr, pointerCount_ptr, touchInfo);
            }
        }

        /// <inheritdoc cref="GetPointerPenInfo(uint, POINTER_PEN_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerPenInfo(uint pointerId, out Windows.Win32.UI.Input.Pointer.POINTER_PEN_INFO penInfo)
        {
            // The pen-info structure is pinned as an `out` target.
            fixed (Windows.Win32.UI.Input.Pointer.POINTER_PEN_INFO* penInfo_ptr = &penInfo)
            {
                return GetPointerPenInfo(pointerId, penInfo_ptr);
            }
        }

        /// <inheritdoc cref="GetPointerPenInfoHistory(uint, uint*, POINTER_PEN_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerPenInfoHistory(uint pointerId, ref uint entriesCount, Windows.Win32.UI.Input.Pointer.POINTER_PEN_INFO* penInfo)
        {
            // Pins the entry count for the pen history query. The caller's buffer pointer is
            // passed unchanged.
            fixed (uint* entriesCount_ptr = &entriesCount)
            {
                return GetPointerPenInfoHistory(pointerId, entriesCount_ptr, penInfo);
            }
        }

        /// <inheritdoc cref="GetPointerFramePenInfo(uint, uint*, POINTER_PEN_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerFramePenInfo(uint pointerId, ref uint pointerCount, Windows.Win32.UI.Input.Pointer.POINTER_PEN_INFO* penInfo)
        {
            // Pins the pointer count for the pen frame query.
            fixed (uint* pointerCount_ptr = &pointerCount)
            {
                return GetPointerFramePenInfo(pointerId, pointerCount_ptr, penInfo);
            }
        }

        /// <inheritdoc cref="GetPointerFramePenInfoHistory(uint, uint*, uint*, POINTER_PEN_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerFramePenInfoHistory(uint pointerId, ref uint entriesCount, ref uint pointerCount, Windows.Win32.UI.Input.Pointer.POINTER_PEN_INFO* penInfo)
        {
            // Pins the two counts for the pen frame history. The argument order below again puts
            // entries first.
            fixed (uint* pointerCount_ptr = &pointerCount)
            fixed (uint* entriesCount_ptr = &entriesCount)
            {
                return GetPointerFramePenInfoHistory(pointerId, entriesCount_ptr, pointerCount_ptr, penInfo);
            }
        }

        /// <inheritdoc cref="InjectSyntheticPointerInput(HSYNTHETICPOINTERDEVICE, POINTER_TYPE_INFO*, uint)" />
        public static unsafe Windows.Win32.Foundation.BOOL InjectSyntheticPointerInput(Windows.Win32.UI.Controls.HSYNTHETICPOINTERDEVICE device, ReadOnlySpan<Windows.Win32.UI.Controls.POINTER_TYPE_INFO> pointerInfo)
        {
            // Pins the read-only span of pointer descriptions so native code can read them in
            // place.
            fixed (Windows.Win32.UI.Controls.POINTER_TYPE_INFO* pointerInfo_ptr = &pointerInfo.GetPinnableReference())
            {
                // Unlike `InjectTouchInput`, the count here follows the pointer; it still comes
                // from the span length.
                return InjectSyntheticPointerInput(device, pointerInfo_ptr, (uint)pointerInfo.Length);
            }
        }

        /// <inheritdoc cref="GetPointerInputTransform(uint, uint, INPUT_TRANSFORM*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerInputTransform(uint pointerId, Span<Windows.Win32.UI.Input.Pointer.INPUT_TRANSFORM> inputTransform)
        {
            // The span length serves as the capacity of the transform buffer.
            fixed (Windows.Win32.UI.Input.Pointer.INPUT_TRANSFORM* inputTransform_ptr = &inputTransform.GetPinnableReference())
            {
                // The count is passed before the pointer, matching this call's parameter order.
                return GetPointerInputTransform(pointerId, (uint)inputTransform.Length, inputTransform_ptr);
            }
        }

        /// <inheritdoc cref="GetPointerDevices(uint*, POINTER_DEVICE_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerDevices(ref uint deviceCount, Windows.Win32.UI.Controls.POINTER_DEVICE_INFO* pointerDevices)
        {
            // Pins the device count, which goes in and may come back changed. The device buffer is
            // the caller's raw pointer.
            fixed (uint* deviceCount_ptr = &deviceCount)
            {
                return GetPointerDevices(deviceCount_ptr, pointerDevices);
            }
        }

        /// <inheritdoc cref="GetPointerDevice(HANDLE, POINTER_DEVICE_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerDevice(global::System.Runtime.InteropServices.SafeHandle device, out Windows.Win32.UI.Controls.POINTER_DEVICE_INFO pointerDevice)
        {
            // Same add-ref bookkeeping as `GetRawInputDeviceInfo`, but a null handle is rejected
            // rather than mapped to zero.
            bool device_addRef = false;
            try
            {
                // Pins the `out` device-info structure before the handle is resolved, so the pin
                // covers the whole native call.
                fixed (Windows.Win32.UI.Controls.POINTER_DEVICE_INFO* pointerDevice_ptr = &pointerDevice)
                {
                    Windows.Win32.Foundation.HANDLE device_handle;
                    if (device is object)
                    {
                        device.DangerousAddRef(ref device_addRef);
                        device_handle = (Windows.Win32.Foundation.HANDLE)device.DangerousGetHandle();
                    }
                    else
                    {
                        // A null handle throws here. `device_addRef` is still false, so the
                        // `finally` block releases nothing.
                        throw new ArgumentNullException(nameof(device));
                    }

                    // Returns while the reference is still held; the `finally` block runs only
                    // after the native call has finished.
                    return GetPointerDevice(device_handle, pointerDevice_ptr);
                }
            }
            finally
            {
                // Balances the add-ref taken above, and runs whether the native call returned
                // normally or threw.
                if (device_addRef)
                {
                    device.DangerousRelease();
                }
            }
        }

        /// <inheritdoc cref="GetPointerDeviceProperties(HANDLE, uint*, POINTER_DEVICE_PROPERTY*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerDeviceProperties(global::System.Runtime.InteropServices.SafeHandle device, ref uint propertyCount, Windows.Win32.UI.Controls.POINTER_DEVICE_PROPERTY* pointerProperties)
        {
            // Tracks the add-ref for the device handle across the property query.
            bool device_addRef = false;
            try
            {
                // Pins the property count that the native side reads and may update.
                fixed (uint* propertyCount_ptr = &propertyCount)
                {
                    Windows.Win32.Foundation.HANDLE device_handle;
                    if (device is object)
                    {
                        device.DangerousAddRef(ref device_addRef);
                        device_handle = (Windows.Win32.Foundation.HANDLE)device.DangerousGetHandle();
                    }
                    else
                    {
                        // Null device handles are rejected here, as in the other pointer-device
                        // overloads.
                        throw new ArgumentNullException(nameof(device));
                    }

                    return GetPointerDeviceProperties(device_handle, propertyCount_ptr, pointerProperties);
                }
            }
            finally
            {
                if (device_addRef)
                {
                    device.DangerousRelease();
                }
            }
        }

        /// <inheritdoc cref="GetPointerDeviceRects(HANDLE, RECT*, RECT*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerDeviceRects(global::System.Runtime.InteropServices.SafeHandle device, out Windows.Win32.Foundation.RECT pointerDeviceRect, out Windows.Win32.Foundation.RECT displayRect)
        {
            // Same SafeHandle bookkeeping as the other pointer-device methods, with two `out`
            // rectangles to pin.
            bool device_addRef = false;
            try
            {
                // Both rectangles are pinned for the call. The declaration order differs from the
                // argument order, so the native side still receives the device rectangle first.
                fixed (Windows.Win32.Foundation.RECT* displayRect_ptr = &displayRect)
                fixed (Windows.Win32.Foundation.RECT* pointerDeviceRect_ptr = &pointerDeviceRect)
                {
                    Windows.Win32.Foundation.HANDLE device_handle;
                    if (device is object)
                    {
                        device.DangerousAddRef(ref device_addRef);
                        device_handle = (Windows.Win32.Foundation.HANDLE)device.DangerousGetHandle();
                    }
                    else
                    {
                        // Throws before any add-ref, so the `finally` block has nothing to undo.
                        throw new ArgumentNullException(nameof(device));
                    }

                    return GetPointerDeviceRects(device_handle, pointerDeviceRect_ptr, displayRect_ptr);
                }
            }
            finally
            {
                if (device_addRef)
                {
                    device.DangerousRelease();
                }
            }
        }

        /// <inheritdoc cref="GetPointerDeviceCursors(HANDLE, uint*, POINTER_DEVICE_CURSOR_INFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetPointerDeviceCursors(global::System.Runtime.InteropServices.SafeHandle device, ref uint cursorCount, Windows.Win32.UI.Controls.POINTER_DEVICE_CURSOR_INFO* deviceCursors)
        {
            // Add-ref flag for the device handle used by the cursor query.
            bool device_addRef = false;
            try
            {
                // Pins the cursor count. The cursor buffer is the caller's raw pointer, passed
                // through unchanged.
                fixed (uint* cursorCount_ptr = &cursorCount)
                {
                    Windows.Win32.Foundation.HANDLE device_handle;
                    if (device is object)
                    {
                        device.DangerousAddRef(ref device_addRef);
                        device_handle = (Windows.Win32.Foundation.HANDLE)device.DangerousGetHandle();
                    }
                    else
                    {
                        // The null-device case throws, matching every other pointer-device
                        // overload in this class.
                        throw new ArgumentNullException(nameof(device));
                    }

                    return GetPointerDeviceCursors(device_handle, cursorCount_ptr, deviceCursors);
                }
            }
            finally
            {
                if (device_addRef)
                {
                    device.DangerousRelease();
                }
            }
        }

        /// <inheritdoc cref="GetRawPointerDeviceData(uint, uint, uint, POINTER_DEVICE_PROPERTY*, int*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetRawPointerDeviceData(uint pointerId, uint historyCount, Span<Windows.Win32.UI.Controls.POINTER_DEVICE_PROPERTY> pProperties, out int pValues)
        {
            // Pins the property span and the single `pValues` integer, whose address is what the
            // native side receives.
            fixed (Windows.Win32.UI.Controls.POINTER_DEVICE_PROPERTY* pProperties_ptr = &pProperties.GetPinnableReference())
            fixed (int* pValues_ptr = &pValues)
            {
                // The property count comes from the span length, and `historyCount` is passed as
                // given.
                return GetRawPointerDeviceData(pointerId, historyCount, (uint)pProperties.Length, pProperties_ptr, pValues_ptr);
            }
        }

        /// <inheritdoc cref="GetTouchInputInfo(HTOUCHINPUT, uint, TOUCHINPUT*, int)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetTouchInputInfo(Windows.Win32.UI.Input.Touch.HTOUCHINPUT hTouchInput, Span<Windows.Win32.UI.Input.Touch.TOUCHINPUT> pInputs, int cbSize)
        {
            // Pins the span of touch entries the native call fills.
            fixed (Windows.Win32.UI.Input.Touch.TOUCHINPUT* pInputs_ptr = &pInputs.GetPinnableReference())
            {
                // The span length becomes the entry count; `cbSize` is the per-entry size,
                // supplied by the caller.
                return GetTouchInputInfo(hTouchInput, (uint)pInputs.Length, pInputs_ptr, cbSize);
            }
        }

        /// <inheritdoc cref="GetGestureInfo(HGESTUREINFO, GESTUREINFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetGestureInfo(Windows.Win32.UI.Input.Touch.HGESTUREINFO hGestureInfo, out Windows.Win32.UI.Input.Touch.GESTUREINFO pGestureInfo)
        {
            // The `out` gesture structure is pinned as the native call's output target.
            fixed (Windows.Win32.UI.Input.Touch.GESTUREINFO* pGestureInfo_ptr = &pGestureInfo)
            {
                return GetGestureInfo(hGestureInfo, pGestureInfo_ptr);
            }
        }

        /// <inheritdoc cref="GetGestureExtraArgs(HGESTUREINFO, uint, byte*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetGestureExtraArgs(Windows.Win32.UI.Input.Touch.HGESTUREINFO hGestureInfo, Span<byte> pExtraArgs)
        {
            // Pins the byte buffer for the extra gesture data.
            fixed (byte* pExtraArgs_ptr = &pExtraArgs.GetPinnableReference())
            {
                // The byte count comes from the span length; for example, a 16-byte span passes
                // 16.
                return GetGestureExtraArgs(hGestureInfo, (uint)pExtraArgs.Length, pExtraArgs_ptr);
            }
        }

        /// <inheritdoc cref="SetGestureConfig(HWND, uint, uint, GESTURECONFIG*, uint)" />
        public static unsafe Windows.Win32.Foundation.BOOL SetGestureConfig(Windows.Win32.Foundation.HWND hwnd, uint dwReserved, Span<Windows.Win32.UI.Input.Touch.GESTURECONFIG> pGestureConfig, uint cbSize)
        {
            // Pins the span of configuration entries.
            fixed (Windows.Win32.UI.Input.Touch.GESTURECONFIG* pGestureConfig_ptr = &pGestureConfig.GetPinnableReference())
            {
                // The entry count sits between the reserved value and the pointer, and is taken
                // from the span length.
                return SetGestureConfig(hwnd, dwReserved, (uint)pGestureConfig.Length, pGestureConfig_ptr, cbSize);
            }
        }

        /// <inheritdoc cref="GetGestureConfig(HWND, uint, uint, uint*, GESTURECONFIG*, uint)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetGestureConfig(Windows.Win32.Foundation.HWND hwnd, uint dwReserved, uint dwFlags, in uint pcIDs, Windows.Win32.UI.Input.Touch.GESTURECONFIG* pGestureConfig, uint cbSize)
        {
            // `pcIDs` is received by `in` reference and pinned, so the native side gets the
            // address of the caller's variable.
            fixed (uint* pcIDs_ptr = &pcIDs)
            {
                return GetGestureConfig(hwnd, dwReserved, dwFlags, pcIDs_ptr, pGestureConfig, cbSize);
            }
        }

        /// <inheritdoc cref="LoadString(HINSTANCE, uint, PWSTR, int)" />
        public static int LoadString(global::System.Runtime.InteropServices.SafeHandle hInstance, uint uID, Windows.Win32.Foundation.PWSTR lpBuffer, int cchBufferMax)
        {
            // No pinning is needed here because every other argument is already a raw value; only
            // the instance handle needs add-ref bookkeeping.
            bool hInstance_addRef = false;
            try
            {
                Windows.Win32.Foundation.HINSTANCE hInstance_handle;
                if (hInstance is object)
                {
                    hInstance.DangerousAddRef(ref hInstance_addRef);
                    hInstance_handle = (Windows.Win32.Foundation.HINSTANCE)hInstance.DangerousGetHandle();
                }
                else
                {
                    // A null instance handle becomes the default HINSTANCE instead of throwing.
                    hInstance_handle = default;
                }

                // The caller's buffer and its maximum length pass through unchanged, so the caller
                // must make sure they agree.
                return LoadString(hInstance_handle, uID, lpBuffer, cchBufferMax);
            }
            finally
            {
                if (hInstance_addRef)
                {
                    // Balances the add-ref taken above. It is skipped when the handle was null or
                    // when `DangerousAddRef` threw.
                    hInstance.DangerousRelease();
                }
            }
        }

        /// <inheritdoc cref="wvsprintf(PWSTR, PCWSTR, sbyte*)" />
        public static unsafe int wvsprintf(Windows.Win32.Foundation.PWSTR param0, string param1, in sbyte arglist)
        {
            // Pins the first `sbyte` of the argument list and the format string. The output buffer
            // `param0` is already a raw PWSTR.
            fixed (sbyte* arglist_ptr = &arglist)
            fixed (char* param1_ptr = param1)
            {
                return wvsprintf(param0, (Windows.Win32.Foundation.PCWSTR)param1_ptr, arglist_ptr);
            }
        }

        /// <inheritdoc cref="wsprintf(PWSTR, PCWSTR)" />
        public static unsafe int wsprintf(Windows.Win32.Foundation.PWSTR param0, string param1)
        {
            // Only the format string needs pinning. The output buffer is the caller's raw PWSTR.
            fixed (char* param1_ptr = param1)
            {
                return wsprintf(param0, (Windows.Win32.Foundation.PCWSTR)param1_ptr);
            }
        }

        /// <inheritdoc cref="RegisterWindowMessage(PCWSTR)" />
        public static unsafe uint RegisterWindowMessage(string lpString)
        {
            // The message name string is pinned and passed as a null-terminated PCWSTR.
            fixed (char* lpString_ptr = lpString)
            {
                return RegisterWindowMessage((Windows.Win32.Foundation.PCWSTR)lpString_ptr);
            }
        }

        /// <inheritdoc cref="GetMessage(MSG*, HWND, uint, uint)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetMessage(out Windows.Win32.UI.WindowsAndMessaging.MSG lpMsg, Windows.Win32.Foundation.HWND hWnd, uint wMsgFilterMin, uint wMsgFilterMax)
        {
            // Pins the `out` MSG so the retrieved message is written straight into the caller's
            // variable.
            fixed (Windows.Win32.UI.WindowsAndMessaging.MSG* lpMsg_ptr = &lpMsg)
            {
                return GetMessage(lpMsg_ptr, hWnd, wMsgFilterMin, wMsgFilterMax);
            }
        }

        /// <inheritdoc cref="TranslateMessage(MSG*)" />
        public static unsafe Windows.Win32.Foundation.BOOL TranslateMessage(in Windows.Win32.UI.WindowsAndMessaging.MSG lpMsg)
        {
            // Because `in` passes by reference, the pinned address points at the caller's MSG
            // rather than at a local copy.
            fixed (Windows.Win32.UI.WindowsAndMessaging.MSG* lpMsg_ptr = &lpMsg)
            {
                return TranslateMessage(lpMsg_ptr);
            }
        }

        /// <inheritdoc cref="DispatchMessage(MSG*)" />
        public static unsafe Windows.Win32.Foundation.LRESULT DispatchMessage(in Windows.Win32.UI.WindowsAndMessaging.MSG lpMsg)
        {
            // Same by-reference pinning of the caller's MSG as in `TranslateMessage`. The LRESULT
            // is returned unchanged.
            fixed (Windows.Win32.UI.WindowsAndMessaging.MSG* lpMsg_ptr = &lpMsg)
            {
                return DispatchMessage(lpMsg_ptr);
            }
        }

        /// <inheritdoc cref="PeekMessage(MSG*, HWND, uint, uint, PEEK_MESSAGE_REMOVE_TYPE)" />
        public static unsafe Windows.Win32.Foundation.BOOL PeekMessage(out Windows.Win32.UI.WindowsAndMessaging.MSG lpMsg, Windows.Win32.Foundation.HWND hWnd, uint wMsgFilterMin, uint wMsgFilterMax, Windows.Win32.UI.WindowsAndMessaging.PEEK_MESSAGE_REMOVE_TYPE wRemoveMsg)
        {
            // Pins the `out` MSG that the native call fills when a message is available. The
            // filter range and removal flag pass through as given.
            fixed (Windows.Win32.UI.WindowsAndMessaging.MSG* lpMsg_ptr = &lpMsg)
            {
                return PeekMessage(lpMsg_ptr, hWnd, wMsgFilterMin, wMsgFilterMax, wRemoveMsg);
            }
        }

        /// <inheritdoc cref="RegisterDeviceNotification(HANDLE, void*, REGISTER_NOTIFICATION_FLAGS)" />
        public static unsafe UnregisterDeviceNotificationSafeHandle RegisterDeviceNotification(global::System.Runtime.InteropServices.SafeHandle hRecipient, void* NotificationFilter, Windows.Win32.UI.WindowsAndMessaging.REGISTER_NOTIFICATION_FLAGS Flags)
        {
            // Add-ref flag for the recipient handle. The recipient is held only for the
            // registration call itself.
            bool hRecipient_addRef = false;
            try
            {
                Windows.Win32.Foundation.HANDLE hRecipient_handle;
                if (hRecipient is object)
                {
                    hRecipient.DangerousAddRef(ref hRecipient_addRef);
                    hRecipient_handle = (Windows.Win32.Foundation.HANDLE)hRecipient.DangerousGetHandle();
                }
                else
                {
                    // A null recipient throws before any add-ref or native call.
                    throw new ArgumentNullException(nameof(hRecipient));
                }

                // The native result is cast to `nint` and passed, together with `true`, to the
                // wrapper's constructor. The caller receives the wrapper instead of the raw value.
                return new UnregisterDeviceNotificationSafeHandle(
                    (nint)RegisterDeviceNotification(hRecipient_handle, NotificationFilter, Flags),
                    true);
            }
            finally
            {
                if (hRecipient_addRef)
                {
                    // Releases the recipient after the wrapper has been built; the returned
                    // wrapper does not depend on this reference.
                    hRecipient.DangerousRelease();
                }
            }
        }

        /// <inheritdoc cref="InSendMessageEx(void*)" />
        public static unsafe uint InSendMessageEx()
        {
            // This overload takes no arguments and supplies a null pointer for the single pointer
            // parameter.
            return InSendMessageEx(null);
        }

        /// <inheritdoc cref="UnregisterClass(PCWSTR, HINSTANCE)" />
        public static unsafe Windows.Win32.Foundation.BOOL UnregisterClass(string lpClassName, global::System.Runtime.InteropServices.SafeHandle hInstance)
        {
            // Add-ref flag for the optional instance handle.
            bool hInstance_addRef = false;
            try
            {
                // The class name is pinned before the handle is resolved, so both stay valid for
                // the native call.
                fixed (char* lpClassName_ptr = lpClassName)
                {
                    Windows.Win32.Foundation.HINSTANCE hInstance_handle;
                    if (hInstance is object)
                    {
                        hInstance.DangerousAddRef(ref hInstance_addRef);
                        hInstance_handle = (Windows.Win32.Foundation.HINSTANCE)hInstance.DangerousGetHandle();
                    }
                    else
                    {
                        // A null instance handle becomes the default HINSTANCE.
                        hInstance_handle = default;
                    }

                    return UnregisterClass((Windows.Win32.Foundation.PCWSTR)lpClassName_ptr, hInstance_handle);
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

        /// <inheritdoc cref="GetClassInfo(HINSTANCE, PCWSTR, WNDCLASSW*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetClassInfo(global::System.Runtime.InteropServices.SafeHandle hInstance, string lpClassName, out Windows.Win32.UI.WindowsAndMessaging.WNDCLASSW lpWndClass)
        {
            // Add-ref flag for the optional instance handle used in the class lookup.
            bool hInstance_addRef = false;
            try
            {
                fixed (char* lpClassName_ptr = lpClassName)
                {
                    Windows.Win32.Foundation.HINSTANCE hInstance_handle;
                    if (hInstance is object)
                    {
                        hInstance.DangerousAddRef(ref hInstance_addRef);
                        hInstance_handle = (Windows.Win32.Foundation.HINSTANCE)hInstance.DangerousGetHandle();
                    }
                    else
                    {
                        hInstance_handle = default;
                    }

                    // `lpWndClass` is forwarded as `out` to an overload that takes it that way, so
                    // it needs no pinning here.
                    return GetClassInfo(hInstance_handle, (Windows.Win32.Foundation.PCWSTR)lpClassName_ptr, out lpWndClass);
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

        /// <inheritdoc cref="GetClassInfoEx(HINSTANCE, PCWSTR, WNDCLASSEXW*)" />
        public static unsafe Windows.Win32.Foundation.BOOL GetClassInfoEx(global::System.Runtime.InteropServices.SafeHandle hInstance, string lpszClass, out Windows.Win32.UI.WindowsAndMessaging.WNDCLASSEXW lpwcx)
        {
            // Same bookkeeping as `GetClassInfo`, but for the extended class structure.
            bool hInstance_addRef = false;
            try
            {
                fixed (char* lpszClass_ptr = lpszClass)
                {
                    Windows.Win32.Foundation.HINSTANCE hInstance_handle;
                    if (hInstance is object)
                    {
                        hInstance.DangerousAddRef(ref hInstance_addRef);
                        hInstance_handle = (Windows.Win32.Foundation.HINSTANCE)hInstance.DangerousGetHandle();
                    }
                    else
                    {
                        hInstance_handle = default;
                    }

                    // The extended structure is forwarded as `out`, like `lpWndClass` in
                    // `GetClassInfo`.
                    return GetClassInfoEx(hInstance_handle, (Windows.Win32.Foundation.PCWSTR)lpszClass_ptr, out lpwcx);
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

        /// <inheritdoc cref="CreateWindowEx(WINDOW_EX_STYLE, PCWSTR, PCWSTR, WINDOW_STYLE, int, int, int, int, HWND, HMENU, HINSTANCE, void*)" />
        public static unsafe Windows.Win32.Foundation.HWND CreateWindowEx(Windows.Win32.UI.WindowsAndMessaging.WINDOW_EX_STYLE dwExStyle, string lpClassName, string lpWindowName, Windows.Win32.UI.WindowsAndMessaging.WINDOW_STYLE dwStyle, int X, int Y, int nWidth, int nHeight, Windows.Win32.Foundation.HWND hWndParent, global::System.Runtime.InteropServices.SafeHandle hMenu, global::System.Runtime.InteropServices.SafeHandle hInstance, void* lpParam)
        {
            // Each SafeHandle has its own flag so that each one is released only if its own
            // add-ref succeeded.
            bool hMenu_addRef = false;
            bool hInstance_addRef = false;
            try
            {
                // Pins both strings. A null window name or class name yields a null pointer rather
                // than an exception.
                fixed (char* lpWindowName_ptr = lpWindowName)
                fixed (char* lpClassName_ptr = lpClassName)
                {
                    Windows.Win32.UI.WindowsAndMessaging.HMENU hMenu_handle;
                    if (hMenu is object)
                    {
                        hMenu.DangerousAddRef(ref hMenu_addRef);
                        hMenu_handle = (Windows.Win32.UI.WindowsAndMessaging.HMENU)hMenu.DangerousGetHandle();
                    }
                    else
                    {
                        // A null menu handle becomes the default HMENU.
                        hMenu_handle = default;
                    }

                    Windows.Win32.Foundation.HINSTANCE hInstance_handle;
                    if (hInstance is object)
                    {
                        // If this add-ref throws after the menu's has succeeded, the `finally`
                        // block still releases the menu, because only `hMenu_addRef` is true.
                        hInstance.DangerousAddRef(ref hInstance_addRef);
                        hInstance_handle = (Windows.Win32.Foundation.HINSTANCE)hInstance.DangerousGetHandle();
                    }
                    else
                    {
                        hInstance_handle = default;
                    }

                    // Only raw pointers and handle values are passed; the window handle returned
                    // by the native call is handed back as is.
                    return CreateWindowEx(
                    dwExStyle,
                    (Windows.Win32.Foundation.PCWSTR)lpClassName_ptr,
                    (Windows.Win32.Foundation.PCWSTR)lpWindowName_ptr,
                    dwStyle,
                    X,
                    Y,
                    nWidth,
                    nHeight,
                    hWndParent,
                    hMenu_handle,
                    hInstance_handle,
                    lpParam);
                }
            }
            finally
            {
                // Release order does not matter because the two references are independent, but
                // each release is guarded by its own flag.
                if (hMenu_addRef)
                {
                    hMenu.DangerousRelease();
                }

                if (hInstance_addRef)
                {
                    hInstance.DangerousRelease();
                }
            }
        }

        /// <inheritdoc cref="IsMenu(HMENU)" />
        public static Windows.Win32.Foundation.BOOL IsMenu(global::System.Runtime.InteropServices.SafeHandle hMenu)
        {
            // Add-ref flag for the menu handle; a null menu is not accepted here.
            bool hMenu_addRef = false;
            try
            {
                Windows.Win32.UI.WindowsAndMessaging.HMENU hMenu_handle;
                if (hMenu is object)
                {
                    hMenu.DangerousAddRef(ref hMenu_addRef);
                    hMenu_handle = (Windows.Win32.UI.WindowsAndMessaging.HMENU)hMenu.DangerousGetHandle();
                }
                else
                {
                    // Unlike `CreateWindowEx`, a null menu throws instead of becoming the default
                    // HMENU.
                    throw new ArgumentNullException(nameof(hMenu));
                }

                return IsMenu(hMenu_handle);
            }
            finally
            {
                if (hMenu_addRef)
                {
                    hMenu.DangerousRelease();
                }
            }
        }

        /// <inheritdoc cref="UpdateLayeredWindowIndirect(HWND, UPDATELAYEREDWINDOWINFO*)" />
        public static unsafe Windows.Win32.Foundation.BOOL UpdateLayeredWindowIndirect(Windows.Win32.Foundation.HWND hWnd, in Windows.Win32.UI.WindowsAndMessaging.UPDATELAYEREDWINDOWINFO pULWInfo)
        {
            // Pins the caller's structure, passed by `in` reference, and forwards its address to
            // the native call.
            fixed (Windows.Win32.UI.WindowsAndMessaging.UPDATELAYEREDWINDOWINFO* pULWInfo_ptr = &pULWInfo)
            {
                return UpdateLayeredWindowIndirect(hWnd, pULWInfo_ptr);
            }
        }
    }
}

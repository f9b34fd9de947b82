/*
 * Marshals managed strings to and from null-terminated UTF-8 buffers for native calls. The runtime
 * gets the single shared instance through GetInstance and calls MarshalManagedToNative before the
 * call. It then calls CleanUpNativeData to free the buffer that method allocated with
 * AllocHGlobal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace SuperDesktop.Helpers
{
    public sealed class UTF8Marshaler : ICustomMarshaler
    {
        // 单例实例
        private static readonly UTF8Marshaler instance = new UTF8Marshaler();

        /// <summary>
        /// The runtime needs this static factory on any custom marshaler. The cookie is ignored and
        /// every caller gets the same stateless instance.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            return instance;
        }

        /// <summary>
        /// Managed strings need no cleanup, so this is left empty.
        /// </summary>
        public void CleanUpManagedData(object managedObj) { }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            // 自动释放首地址内存，避免队尾内存泄露
            Marshal.FreeHGlobal(pNativeData);
        }

        /// <summary>
        /// -1 tells the runtime the native data is not a fixed-size value type.
        /// </summary>
        public int GetNativeDataSize() => -1;

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            // Null maps to a null pointer, which is the reverse of MarshalNativeToManaged
            // returning null for IntPtr.Zero.
            if (managedObj == null) return IntPtr.Zero;
            if (!(managedObj is string)) throw new InvalidOperationException();

            byte[] utf8Bytes = Encoding.UTF8.GetBytes(managedObj as string);

            // One extra byte is allocated for the terminator. For example, "你好" encodes to 6
            // bytes, so 7 are allocated.
            IntPtr nativeData = Marshal.AllocHGlobal(utf8Bytes.Length + 1);

            Marshal.Copy(utf8Bytes, 0, nativeData, utf8Bytes.Length);
            // 统一加入末尾\0，兼容c/c++调用
            Marshal.WriteByte(nativeData, utf8Bytes.Length, 0);
            return nativeData;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero) return null;

            // The length is unknown, so bytes are read one at a time until the first zero byte.
            // The native side must supply that terminator.
            List<byte> bytes = new List<byte>();
            int offset = 0;

            while (true)
            {
                byte b = Marshal.ReadByte(pNativeData, offset);

                // 直到遇到\0
                if (b == 0) break;

                bytes.Add(b);
                offset++;
            }

            // Any bytes after an embedded zero are never read, so such a string comes back cut
            // short.
            return Encoding.UTF8.GetString(bytes.ToArray(), 0, bytes.Count);
        }
    }
}

/*
 * Custom marshaler that hands strings to native code as null-terminated UTF-8 in unmanaged memory
 * and reads such buffers back into strings; the runtime obtains the single shared instance through
 * GetInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace SuperDesktop.Helpers
{
    public sealed class UTF8Marshaler : ICustomMarshaler
    {
        static readonly UTF8Marshaler instance = new UTF8Marshaler();
        public static ICustomMarshaler GetInstance(string cookie) => instance;

        public void CleanUpManagedData(object managedObj)
        {
        }

        public void CleanUpNativeData(IntPtr pNativeData) => Marshal.FreeHGlobal(pNativeData);

        /// <summary>
        /// -1 tells the interop layer that this marshaler does not handle a fixed-size value type.
        /// </summary>
        public int GetNativeDataSize() => -1;

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null) return IntPtr.Zero;
            
            if (!(managedObj is string)) throw new System.InvalidOperationException();

            byte[] bytes = Encoding.UTF8.GetBytes(managedObj as string);
            // One extra byte holds the terminator; for example "é" encodes to 2 bytes, so 3 are
            // allocated. CleanUpNativeData releases this buffer with FreeHGlobal.
            IntPtr nativeData = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, nativeData, bytes.Length);
            Marshal.WriteByte(nativeData, bytes.Length, 0); // null terminator
            return nativeData;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero) return null;

            List<byte> bytes = new List<byte>();

            int offset = 0;
            // Scans byte by byte until a zero, so the native buffer must be null-terminated or the
            // reads run past its end.
            while (true)
            {
                byte b = Marshal.ReadByte(pNativeData, offset);
                if (b == 0)
                {
                    // null terminator found
                    break;
                }
                bytes.Add(b);
                offset++;
            }

            return Encoding.UTF8.GetString(bytes.ToArray(), 0, bytes.Count);
        }
    }
}

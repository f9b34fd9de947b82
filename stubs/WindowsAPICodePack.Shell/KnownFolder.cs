// Stand-in for WindowsAPICodePack's KnownFolderHelper and IKnownFolder
// (Microsoft.WindowsAPICodePack.Shell): a known folder opened with SHGetKnownFolderItem, whose
// items are listed through IShellItem/IEnumShellItems.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public interface IKnownFolder : IEnumerable<ShellObject>
    {
    }

    public static class KnownFolderHelper
    {
        public static IKnownFolder FromKnownFolderId(Guid knownFolderId)
        {
            var iid = typeof(IShellItem).GUID;
            SHGetKnownFolderItem(ref knownFolderId, 0, IntPtr.Zero, ref iid, out var item);
            return new KnownFolder(item);
        }

        [DllImport("shell32.dll", PreserveSig = false)]
        private static extern void SHGetKnownFolderItem(ref Guid rfid, int flags, IntPtr token, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IShellItem item);

        private sealed class KnownFolder : IKnownFolder
        {
            private static Guid BHID_EnumItems = new Guid("94f60519-2850-4924-aa5a-d15e84868039");
            private readonly IShellItem folder;

            public KnownFolder(IShellItem folder) => this.folder = folder;

            public IEnumerator<ShellObject> GetEnumerator()
            {
                var iid = typeof(IEnumShellItems).GUID;
                var items = (IEnumShellItems)folder.BindToHandler(IntPtr.Zero, ref BHID_EnumItems, ref iid);
                while (items.Next(1, out var item, out var fetched) == 0 && fetched == 1)
                    yield return new ShellObject(item);
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}

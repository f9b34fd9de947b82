/*
 * Shows the system folder picker through IFileOpenDialog in folder mode and returns the chosen
 * paths. Options are added on top of the dialog's defaults, the start folder is set only when it
 * exists on disk, and the results are read as file-system paths. Every COM object it obtains is
 * released before returning.
 */
using SuperDesktop.Interop;
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;

namespace SuperDesktop.Helpers
{
    public sealed class OpenFolderDialog
    {
        private const int S_OK = 0;

        public string Title { get; set; }

        public bool Multiselect { get; set; }

        public string InitialDirectory { get; set; }

        public string FolderName { get; private set; }

        /// <summary>
        /// Filled only after a confirmed choice; on cancel, FolderName and FolderNames keep any
        /// values from an earlier call.
        /// </summary>
        public string[] FolderNames { get; private set; }

        public bool ShowDialog(IntPtr ownerHandle)
        {
            var openDlg = (IFileOpenDialog)new FileOpenDialog();
            IShellItem item = null;

            if (Title != null)
                openDlg.SetTitle(Title);

            openDlg.GetOptions(out var fos);
            fos |= FOS.PICKFOLDERS
                | FOS.FORCEFILESYSTEM
                | FOS.NOVALIDATE
                | FOS.NOTESTFILECREATE
                | FOS.DONTADDTORECENT;
            if (Multiselect)
                fos |= FOS.ALLOWMULTISELECT;
            openDlg.SetOptions(fos);
            if (Directory.Exists(InitialDirectory))
            {
                // GetObjectForIUnknown adds its own reference, so the raw pointer is released at
                // once and the wrapper is released at the end.
                if (Shell32.SHCreateItemFromParsingName(InitialDirectory, IntPtr.Zero, typeof(IShellItem).GUID, out var ppv) == S_OK)
                {
                    item = (IShellItem)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(ppv);
                    System.Runtime.InteropServices.Marshal.Release(ppv);
                    openDlg.SetFolder(item);
                }
            }

            // Show returns S_OK only when the user confirms; cancelling returns an error HRESULT,
            // so isValid is false.
            var isValid = openDlg.Show(ownerHandle) == S_OK;
            if (isValid)
            {
                openDlg.GetResults(out var folders);
                folders.GetCount(out int count);
                FolderNames = new string[count];
                for (int i = 0; i < count; i++)
                {
                    folders.GetItemAt(i, out var folder);
                    folder.GetDisplayName(SIGDN.FILESYSPATH, out var path);
                    FolderNames[i] = path;
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                }
                // FolderName is the first selected folder, even in multi-select mode.
                FolderName = FolderNames[0];
                System.Runtime.InteropServices.Marshal.ReleaseComObject(folders);
            }

            if (item != null)
                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(openDlg);

            return isValid;
        }

        /// <summary>
        /// Uses the native handle of the WPF window as the dialog's owner.
        /// </summary>
        public bool ShowDialog(Window owner)
        {
            return ShowDialog(new WindowInteropHelper(owner).Handle);
        }
    }
}

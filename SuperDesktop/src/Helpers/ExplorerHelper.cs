/*
 * Wraps the Windows shell for a desktop replacement: launching items, file operations, clipboard
 * cut/copy/paste, property and shortcut dialogs, and change notifications. The static constructor
 * registers two window messages, binds to the desktop shell's dispatch object, reads Explorer's
 * visibility settings, creates a hidden message window and starts recycle-bin watchers, all before
 * any member is used. The hidden window joins the clipboard viewer chain and registers as an app
 * bar. Its window procedure turns clipboard, taskbar-recreation and full-screen notifications into
 * the public events. A detected Explorer restart rebinds the dispatch object. Cleanup of COM
 * objects, watchers and registrations is hooked to process exit.
 */
using Microsoft.Win32;
using SuperDesktop.Interop;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace SuperDesktop.Helpers
{
    public static class ExplorerHelper
    {
        #region Interop Constants

        private const int S_OK = 0;

        private const int CSIDL_Desktop = 0x0000;

        private const int SWC_DESKTOP = 0x0008;

        private const int SWFO_NEEDDISPATCH = 0x0001;

        private const int SVGIO_BACKGROUND = 0x00000000;

        private const int WM_DRAWCLIPBOARD = 0x0016;

        private const int WM_CHANGECBCHAIN = 0x030D;

        /// <summary>
        /// Next window in the clipboard viewer chain; set when joining the chain and rewritten by
        /// the window procedure when the chain changes.
        /// </summary>
        private static IntPtr nextClipboardViewer;

        private static readonly Guid SID_STopLevelBrowser = new Guid(0x4C96BE40, 0x915C, 0x11CF, 0x99, 0xD3, 0x00, 0xAA, 0x00, 0x4A, 0xE8, 0x37);

        #endregion

        #region Events

        public static event EventHandler ExplorerRestarted;

        public static event EventHandler<bool> WindowFullScreenToggled;

        public static event EventHandler ClipboardContentChanged;

        public static event EventHandler<bool> RecycleBinIsEmptyChanged;

        public static event EventHandler FileExtensionVisibleChanged;

        public static event EventHandler HiddenFileVisibleChanged;

        public static event EventHandler SystemHiddenFileVisibieChanged;

        #endregion

        #region Fields

        /// <summary>
        /// Registered IDs, so they are only known at run time and are compared with `if` chains
        /// rather than `switch` cases.
        /// </summary>
        private static readonly uint WM_TASKBARCREATED;

        private static readonly uint WM_FULLSCREENTOGGLED;

        /// <summary>
        /// Desktop shell's dispatch object; stays null if binding fails, and every member that uses
        /// it checks for null first.
        /// </summary>
        private static IShellDispatch4 shellDispatch;

        /// <summary>
        /// Shell window handle seen at the last bind, used to tell a real Explorer restart from a
        /// repeated TaskbarCreated broadcast.
        /// </summary>
        private static IntPtr shellWindowHandle;

        private const string PreferenceSettingsRegPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";

        #endregion

        #region Properties

        /// <summary>
        /// Setters are public, but WatchUserPreference overwrites these from the registry on every
        /// user preference change.
        /// </summary>
        public static bool ShowFileExtension { get; set; }

        public static bool ShowHiddenFile { get; set; }

        public static bool ShowSystemHiddenFile { get; set; }

        #endregion

        static ExplorerHelper()
        {
            // Registered before HookSystemEvents so the window procedure already has both IDs to
            // compare against.
            WM_TASKBARCREATED = User32.RegisterWindowMessage("TaskbarCreated");
            WM_FULLSCREENTOGGLED = User32.RegisterWindowMessage("FullScreenToggled");
            shellDispatch = null;
            shellWindowHandle = IntPtr.Zero;
            LoadShellDispatch();
            WatchUserPreference();
            HookSystemEvents();
            WatchRecycleBin();

            // The ExplorerRestarted handler rebinds the dispatch object; the UserPreferenceChanged
            // handler rereads the registry and raises the visibility events only for values that
            // differ.
            ExplorerRestarted += (sender, e) => LoadShellDispatch();
            SystemEvents.UserPreferenceChanged += (sender, e) => WatchUserPreference();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                if (shellDispatch != null)
                    Marshal.ReleaseComObject(shellDispatch);
            };
        }

        /// <summary>
        /// For each drive, watches `$RECYCLE.BIN` recursively, or the drive root when that folder
        /// is missing; a drive whose root does not exist (such as an empty optical drive) is
        /// skipped.
        /// </summary>
        private static void WatchRecycleBin()
        {
            var drives = DriveInfo.GetDrives();
            foreach (var item in drives)
            {
                var path = Path.Combine(item.Name, "$RECYCLE.BIN");
                if (!Directory.Exists(path))
                {
                    path = Path.GetDirectoryName(path);
                    if (!Directory.Exists(path))
                        continue;
                }
                var watcher = new FileSystemWatcher(path);
                // Each create or delete re-queries the whole recycle bin; FileSystemWatcher raises
                // these on thread-pool threads, so RecycleBinIsEmptyChanged arrives off the UI
                // thread.
                watcher.Created += (sender, e) => UpdateRecycleBinState();
                watcher.Deleted += (sender, e) => UpdateRecycleBinState();
                watcher.IncludeSubdirectories = true;
                watcher.EnableRaisingEvents = true;
                // The process-exit handler captures the watcher, which also keeps it referenced
                // for the life of the process.
                AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
                {
                    watcher.EnableRaisingEvents = false;
                    watcher.Dispose();
                };
            }
        }

        private static void HookSystemEvents()
        {
            var window = new MsgFilterWindow();
            window.CreateHandle(new System.Windows.Forms.CreateParams());
            // This joins the clipboard viewer chain. The window procedure forwards
            // WM_DRAWCLIPBOARD to the next viewer.
            nextClipboardViewer = User32.SetClipboardViewer(window.Handle);

            // Registering as an app bar makes the shell post WM_FULLSCREENTOGGLED to this window
            // when a full-screen window appears or goes away.
            var abd = new APPBARDATA() { hWnd = window.Handle, uCallbackMessage = WM_FULLSCREENTOGGLED };
            abd.cbSize = Marshal.SizeOf(abd);
            Shell32.SHAppBarMessage(ABM.NEW, ref abd);

            // Teardown undoes the registrations in reverse order before destroying the window
            // whose handle they name.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                Shell32.SHAppBarMessage(ABM.REMOVE, ref abd);
                User32.ChangeClipboardChain(window.Handle, nextClipboardViewer);
                window.DestroyHandle();
            };
        }

        private static void LoadShellDispatch()
        {
            // Captured first so the handle is current even if the binding below throws.
            shellWindowHandle = User32.GetShellWindow();

            IShellWindows shellWindows = null;
            Interop.IServiceProvider serviceProvider = null;
            IShellBrowser shellBrowser = null;
            IShellView shellView = null;
            IShellFolderViewDual shellFolderViewDual = null;
            try
            {
                shellWindows = (IShellWindows)new ShellWindows();
                // Locates the desktop's shell view through the ShellWindows collection, then walks
                // browser, active view and background object to reach the Application dispatch
                // object.
                serviceProvider = (Interop.IServiceProvider)shellWindows.FindWindowSW(
                    0,
                    null,
                    SWC_DESKTOP,
                    out var pHWND,
                    SWFO_NEEDDISPATCH);
                shellBrowser = (IShellBrowser)serviceProvider.QueryService(SID_STopLevelBrowser, typeof(IShellBrowser).GUID);
                shellBrowser.QueryActiveShellView(out shellView);
                shellView.GetItemObject(SVGIO_BACKGROUND, typeof(IDispatch).GUID, out var ppv);
                shellFolderViewDual = (IShellFolderViewDual)Marshal.GetObjectForIUnknown(ppv);
                // GetObjectForIUnknown adds its own reference, so the raw pointer from
                // GetItemObject is released here.
                Marshal.Release(ppv);
                shellDispatch = (IShellDispatch4)shellFolderViewDual.Application;
            }
            catch { }
            finally
            {
                if (shellWindows != null)
                    Marshal.ReleaseComObject(shellWindows);
                if (serviceProvider != null)
                    Marshal.ReleaseComObject(serviceProvider);
                if (shellBrowser != null)
                    Marshal.ReleaseComObject(shellBrowser);
                if (shellView != null)
                    Marshal.ReleaseComObject(shellView);
                if (shellFolderViewDual != null)
                    Marshal.ReleaseComObject(shellFolderViewDual);
            }
        }

        #region Shell Operations

        /// <summary>
        /// Both shell commands do nothing when the dispatch object is missing, and swallow any COM
        /// error.
        /// </summary>
        public static void ToggleDesktop()
        {
            try
            {
                shellDispatch?.ToggleDesktop();
            }
            catch { }
        }

        public static void ShutdownWindows()
        {
            try
            {
                shellDispatch?.ShutdownWindows();
            }
            catch { }
        }

        /// <summary>
        /// Returns the shell's display name (for example, without the extension when Explorer hides
        /// extensions); if the path cannot be parsed, returns the plain file name.
        /// </summary>
        public static string GetDisplayName(string filePath)
        {
            if (Shell32.SHCreateItemFromParsingName(filePath, IntPtr.Zero, typeof(IShellItem).GUID, out var ppv) == S_OK)
            {
                var shellItem = (IShellItem)Marshal.GetObjectForIUnknown(ppv);
                Marshal.Release(ppv);
                shellItem.GetDisplayName(SIGDN.NORMALDISPLAY, out var displayName);
                Marshal.ReleaseComObject(shellItem);
                return displayName;
            }
            else
                return Path.GetFileName(filePath);
        }

        public static void Execute(string filePath, string arguments = null)
        {
            Execute(new ProcessStartInfo(filePath, arguments));
        }

        /// <summary>
        /// Maps the ProcessWindowStyle onto a show command; Normal and any other value use
        /// SHOWNORMAL.
        /// </summary>
        public static void Execute(ProcessStartInfo info)
        {
            var windowStyle = SW.SHOWNORMAL;
            switch (info.WindowStyle)
            {
                case ProcessWindowStyle.Hidden:
                    windowStyle = SW.HIDE;
                    break;
                case ProcessWindowStyle.Minimized:
                    windowStyle = SW.SHOWMINNOACTIVE;
                    break;
                case ProcessWindowStyle.Maximized:
                    windowStyle = SW.SHOWMAXIMIZED;
                    break;
                default:
                    break;
            }

            // With a dispatch object, the launch goes through the desktop shell's ShellExecute,
            // then Process.Start, and errors from both are swallowed; without one, Process.Start
            // errors reach the caller.
            if (shellDispatch != null)
            {
                try
                {
                    shellDispatch.ShellExecute(info.FileName, info.Arguments, info.WorkingDirectory, info.Verb, (int)windowStyle);
                    return;
                }
                catch { }

                try
                {
                    Process.Start(info);
                }
                catch { }
            }
            else
                Process.Start(info);
        }

        #endregion

        #region Shell Context Menu

        /// <summary>
        /// Tries the localized name, then "name (2)", "name (3)" and so on; with "New folder" and
        /// "New folder (2)" present, i runs 1, 2, 3 and "New folder (3)" is created.
        /// </summary>
        public static void CreateNewFolder(string dirPath)
        {
            var name = Path.Combine(dirPath, LocalizedString.NewFolder);
            string path;
            int i = 1;
            do
            {
                path = name;
                if (i > 1)
                    path += $" ({i})";
                i++;
            } while (Directory.Exists(path));
            Directory.CreateDirectory(path);
        }

        public static void ShowCreateShortcutDialog(string lnkPath)
        {
            // The link path follows the comma unquoted.
            Execute("rundll32.exe", "appwiz.cpl,NewLinkHere " + lnkPath);
        }

        /// <summary>
        /// Builds a data object holding both a plain file list and a "Shell IDList Array": a count,
        /// an offset to the parent ID list, one offset per item, four zero bytes that act as an
        /// empty parent, then each absolute item ID list.
        /// </summary>
        public static DataObject CreateFileDropDataObject(IEnumerable<string> filePaths)
        {
            int length = filePaths.Count();
            var memstream = new MemoryStream();
            var writer = new BinaryWriter(memstream);
            writer.Write(length);
            // The header is the count plus length + 1 offsets, so the parent starts at 4 * (length
            // + 2); for 2 files that is 16, the first item at 20 and the second at 20 plus the
            // first item's size.
            int offset = 4 * (length + 2);
            writer.Write(offset);
            offset += 4;

            var pidlBytesArray = new byte[length][];
            int i = 0;
            foreach (var filePath in filePaths)
            {
                var pidl = Shell32.ILCreateFromPath(filePath);
                var pidlSize = Shell32.ILGetSize(pidl);

                pidlBytesArray[i] = new byte[pidlSize];
                Marshal.Copy(pidl, pidlBytesArray[i], 0, pidlSize);

                // The bytes are copied out first, so the native ID list can be freed at once.
                Shell32.ILFree(pidl);

                writer.Write(offset);
                offset += pidlSize;
                i++;
            }

            writer.Write(0);
            // Written after all offsets, in the same order the offsets were computed.
            Array.ForEach(pidlBytesArray, pidl => writer.Write(pidl));

            var dataObject = new DataObject();
            dataObject.SetData(DataFormats.FileDrop, filePaths.ToArray());
            dataObject.SetData("Shell IDList Array", memstream);

            return dataObject;
        }

        public static void ShowPropertiesDialog(IEnumerable<string> filePaths)
        {
            if (filePaths == null || !filePaths.Any())
                return;

            Shell32.SHMultiFileProperties(CreateFileDropDataObject(filePaths), 0);
        }

        public static void ShowSystemPropertiesDialog()
        {
            Execute("control.exe", "system");
        }

        public static void ShowRecycleBinPropertiesDialog()
        {
            Shell32.SHObjectProperties(IntPtr.Zero, SHOP.FILEPATH, "shell:recyclebinFolder", null);
        }

        /// <summary>
        /// pFrom must be a double-null-terminated list, hence the joined "\0" separators and the
        /// trailing "\0\0"; returns true only when SHFileOperation returns 0.
        /// </summary>
        public static bool DeleteFiles(IEnumerable<string> filePaths, bool toRecycle)
        {
            if (filePaths == null || !filePaths.Any())
                return false;

            var shfo = new SHFILEOPSTRUCT
            {
                wFunc = FO.DELETE,
                pFrom = string.Join("\0", filePaths) + "\0\0",
                fAnyOperationsAborted = true
            };
            // ALLOWUNDO sends items to the recycle bin; otherwise deletion is permanent and
            // WANTNUKEWARNING asks the shell to warn about that.
            if (toRecycle)
                shfo.fFlags |= FOF.ALLOWUNDO;
            else
                shfo.fFlags |= FOF.WANTNUKEWARNING;
            return Shell32.SHFileOperation(ref shfo) == 0;
        }

        /// <summary>
        /// newName is taken relative to the file's folder; with appendExtension, "C:\a\b.txt" and
        /// "c" give "C:\a\c.txt". RENAMEONCOLLISION makes the shell pick another name if the target
        /// exists.
        /// </summary>
        public static bool RenameFile(string filePath, string newName, bool appendExtension)
        {
            var newFilePath = Path.Combine(Path.GetDirectoryName(filePath), newName);
            if (appendExtension)
                newFilePath += Path.GetExtension(filePath);
            var shfo = new SHFILEOPSTRUCT
            {
                wFunc = FO.RENAME,
                fFlags = FOF.RENAMEONCOLLISION | FOF.ALLOWUNDO,
                pFrom = filePath + "\0\0",
                pTo = newFilePath + "\0\0",
                fAnyOperationsAborted = true
            };
            return Shell32.SHFileOperation(ref shfo) == 0;
        }

        private static bool CopyOrMoveFiles(IEnumerable<string> filePaths, string destDirPath, bool isMove)
        {
            if (filePaths == null || !filePaths.Any())
                return false;

            var shfo = new SHFILEOPSTRUCT
            {
                wFunc = isMove ? FO.MOVE : FO.COPY,
                fFlags = FOF.ALLOWUNDO,
                pFrom = string.Join("\0", filePaths) + "\0\0",
                pTo = destDirPath + "\0\0",
                fAnyOperationsAborted = true
            };
            // A copy into the folder of the first source would collide with itself, so the shell
            // is asked to give the copies new names; only the first path's folder is compared,
            // ignoring case.
            if (!isMove)
            {
                var srcDirPath = Path.GetDirectoryName(filePaths.First());
                if (string.Equals(destDirPath, srcDirPath, StringComparison.OrdinalIgnoreCase))
                    shfo.fFlags |= FOF.RENAMEONCOLLISION;
            }
            return Shell32.SHFileOperation(ref shfo) == 0;
        }

        public static bool CopyFiles(IEnumerable<string> filePaths, string destDirPath)
        {
            return CopyOrMoveFiles(filePaths, destDirPath, false);
        }

        public static bool MoveFiles(IEnumerable<string> filePaths, string destDirPath)
        {
            return CopyOrMoveFiles(filePaths, destDirPath, true);
        }

        /// <summary>
        /// The caller owns every out value, even when false is returned, and must release the COM
        /// objects and free dirPidl; exceptions are swallowed and success depends only on dirFolder
        /// being set.
        /// </summary>
        internal static bool TryGetShellFolderAndPidl(string dirPath, out IShellFolder desktopFolder, out IShellFolder dirFolder, out IntPtr dirPidl)
        {
            desktopFolder = null;
            dirFolder = null;
            dirPidl = IntPtr.Zero;
            try
            {
                if (S_OK != Shell32.SHGetDesktopFolder(out desktopFolder))
                    return false;
                if (S_OK != Shell32.SHParseDisplayName(dirPath, IntPtr.Zero, out dirPidl, 0, out _))
                    return false;

                if (S_OK != Shell32.SHBindToObject(desktopFolder, dirPidl, IntPtr.Zero, typeof(IShellFolder).GUID, out var ppv))
                    return false;

                dirFolder = (IShellFolder)Marshal.GetObjectForIUnknown(ppv);
                Marshal.Release(ppv);
            }
            catch { }
            return dirFolder != null;
        }

        public static void CreateShortcuts(IEnumerable<string> filePaths, string destDirPath)
        {
            if (filePaths == null || !filePaths.Any())
                return;

            var dataObject = CreateFileDropDataObject(filePaths);

            // Reuses the ID list data object built for drag and drop; destDirPath is where the
            // shortcuts are written.
            Shell32.SHCreateLinks(IntPtr.Zero, destDirPath, dataObject, 1u, IntPtr.Zero);
        }

        public static void PutFilesToClipboard(IEnumerable<string> filePaths, bool isMove)
        {
            if (filePaths == null || !filePaths.Any())
                return;

            var dataObject = CreateFileDropDataObject(filePaths);
            // A cut writes the same four bytes that ExistsCutFilesOnClipboard compares against; a
            // copy writes no drop-effect entry at all.
            if (isMove)
                dataObject.SetData("Preferred Dropeffect", new MemoryStream(BitConverter.GetBytes(2)));
            Clipboard.SetDataObject(dataObject);
        }

        public static bool ExistsCutFilesOnClipboard()
        {
            try
            {
                // Any clipboard error, a missing entry or any other byte content counts as not
                // cut.
                if (Clipboard.GetData("Preferred Dropeffect") is MemoryStream ms)
                {
                    return ms.ToArray().AsSpan().SequenceEqual(BitConverter.GetBytes(2));
                }
            }
            catch { }
            return false;
        }

        public static void PasteFilesFromClipboard(string destDirPath)
        {
            try
            {
                if (Clipboard.GetData(DataFormats.FileDrop) is string[] filePaths)
                {
                    // Whether the files are moved or copied follows the drop effect set by
                    // PutFilesToClipboard.
                    var isMove = ExistsCutFilesOnClipboard();
                    if (CopyOrMoveFiles(filePaths, destDirPath, isMove))
                    {
                        // After a successful move the clipboard is cleared so the same cut cannot
                        // be pasted twice.
                        if (isMove)
                            Clipboard.Clear();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Clears the clipboard only when it holds a file list marked as cut; copied files and
        /// other content are left alone.
        /// </summary>
        public static void ClearCutFilesOnClipboard()
        {
            try
            {
                if (Clipboard.GetData(DataFormats.FileDrop) is string[] filePaths)
                {
                    if (ExistsCutFilesOnClipboard())
                        Clipboard.Clear();
                }
            }
            catch { }
        }

        /// <summary>
        /// Resolves the parent folder to a shell folder, parses the file name relative to it, and
        /// asks that item's IQueryInfo for its hover tip; any failed step returns null.
        /// </summary>
        public static string GetShellObjectInfoTip(string filePath)
        {
            var dirPath = Path.GetDirectoryName(filePath);
            var fileName = Path.GetFileName(filePath);
            IShellFolder desktopFolder = null;
            IShellFolder dirFolder = null;
            IQueryInfo queryInfo = null;
            IntPtr dirPidl = IntPtr.Zero;
            IntPtr itemPidl = IntPtr.Zero;
            try
            {
                if (!TryGetShellFolderAndPidl(dirPath, out desktopFolder, out dirFolder, out dirPidl))
                    return null;

                if (dirFolder == null)
                    return null;

                if (dirFolder.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, fileName, out _, out itemPidl, out _) != S_OK)
                    return null;

                if (dirFolder.GetUIObjectOf(IntPtr.Zero, 1, new[] { itemPidl }, typeof(IQueryInfo).GUID, IntPtr.Zero, out var ppv) != S_OK)
                    return null;

                queryInfo = (IQueryInfo)Marshal.GetObjectForIUnknown(ppv);
                Marshal.Release(ppv);
                if (queryInfo.GetInfoTip(0, out var infoTip) != S_OK)
                    return null;
                return infoTip;
            }
            finally
            {
                if (desktopFolder != null)
                    Marshal.ReleaseComObject(desktopFolder);
                if (dirFolder != null)
                    Marshal.ReleaseComObject(dirFolder);
                if (queryInfo != null)
                    Marshal.ReleaseComObject(queryInfo);
                if (dirPidl != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(dirPidl);
                if (itemPidl != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(itemPidl);
            }
        }

        #endregion

        #region File Listening

        /// <summary>
        /// Reads Explorer's Advanced settings; HideFileExt shows extensions when 0, Hidden and
        /// ShowSuperHidden show files when 1, and a missing or non-integer value means false.
        /// </summary>
        private static void WatchUserPreference()
        {
            using (var explorerKey = Registry.CurrentUser.OpenSubKey(PreferenceSettingsRegPath))
            {
                bool state;
                var value = explorerKey.GetValue("HideFileExt");
                if (value is int i)
                    state = i == 0;
                else
                    state = false;
                // Events fire only on a change; since all three start false, the first call raises
                // only those that are turned on.
                if (ShowFileExtension != state)
                {
                    ShowFileExtension = state;
                    FileExtensionVisibleChanged?.Invoke(null, null);
                }
                value = explorerKey.GetValue("Hidden");
                if (value is int i1)
                    state = i1 == 1;
                else
                    state = false;
                if (ShowHiddenFile != state)
                {
                    ShowHiddenFile = state;
                    HiddenFileVisibleChanged?.Invoke(null, null);
                }
                value = explorerKey.GetValue("ShowSuperHidden");
                if (value is int i2)
                    state = i2 == 1;
                else
                    state = false;
                if (ShowSystemHiddenFile != state)
                {
                    ShowSystemHiddenFile = state;
                    SystemHiddenFileVisibieChanged?.Invoke(null, null);
                }
            }
        }

        /// <summary>
        /// Queries the bins of all drives at once and raises the event on every call, changed or
        /// not; a failed query reports not empty.
        /// </summary>
        internal static void UpdateRecycleBinState()
        {
            var info = new SHQUERYRBINFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            var hresult = Shell32.SHQueryRecycleBin(null, ref info);
            var isEmpty = hresult == S_OK && info.i64NumItems == 0L;
            RecycleBinIsEmptyChanged?.Invoke(null, isEmpty);
        }

        #endregion

        #region Eyecandy

        /// <summary>
        /// Runs in the background: connects to a per-user pipe named with the current user's SID,
        /// waits up to 5 seconds, and writes a single toggle line with the path; any failure is
        /// ignored.
        /// </summary>
        public static void QuickLook(string filePath)
        {
            Task.Run(() =>
            {
                try
                {
                    using (var wind = WindowsIdentity.GetCurrent())
                    {
                        using (var pipeStream = new NamedPipeClientStream(".", "QuickLook.App.Pipe." + wind.User?.Value, PipeDirection.Out))
                        {
                            pipeStream.Connect(5000);

                            using (var sw = new StreamWriter(pipeStream))
                            {
                                sw.WriteLine("QuickLook.App.PipeMessages.Toggle|" + filePath);
                                sw.Flush();
                            }
                        }
                    }
                }
                catch { }
            });
        }

        #endregion

        /// <summary>
        /// Hidden message window behind HookSystemEvents; default processing runs first, then the
        /// handled messages return early.
        /// </summary>
        private sealed class MsgFilterWindow : System.Windows.Forms.NativeWindow
        {
            protected override void WndProc(ref System.Windows.Forms.Message m)
            {
                base.WndProc(ref m);
                if (m.Msg == WM_DRAWCLIPBOARD)
                {
                    // The message is passed down the viewer chain before ClipboardContentChanged
                    // is raised.
                    if (nextClipboardViewer != IntPtr.Zero)
                        User32.SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
                    ClipboardContentChanged?.Invoke(null, System.EventArgs.Empty);
                    return;
                }
                if (m.Msg == WM_CHANGECBCHAIN)
                {
                    // When the window leaving the chain is the next one, its successor in LParam
                    // takes its place; otherwise the notice travels down the chain.
                    if (m.WParam == nextClipboardViewer)
                        nextClipboardViewer = m.LParam;
                    else if (nextClipboardViewer != IntPtr.Zero)
                        User32.SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
                    return;
                }
                if (m.Msg == WM_TASKBARCREATED)
                {
                    // A TaskbarCreated broadcast counts as a restart only if the shell window
                    // handle has changed since the last bind.
                    if (!User32.GetShellWindow().Equals(shellWindowHandle))
                        ExplorerRestarted?.Invoke(null, System.EventArgs.Empty);
                    return;
                }
                if (m.Msg == WM_FULLSCREENTOGGLED)
                {
                    // Only app bar notifications with WParam 2 are reported, with true when LParam
                    // is 1.
                    if (m.WParam.ToInt32() == 2)
                        WindowFullScreenToggled?.Invoke(null, m.LParam.ToInt32() == 1);
                }
            }
        }
    }
}

/*
 * Wraps one Windows shell item (a desktop file, folder or shortcut, or one of two static virtual
 * folders) as a bindable view model. Load resolves a path to an IShellItem, reads shell attributes
 * with file-system fallbacks, fills the metadata properties, then loads the display name and icon
 * and raises Loaded. The COM item sits in a private field. It is released when Load replaces it
 * and in the finalizer, and LoadDisplayName and LoadIcon reuse it whenever the DPI scale, icon
 * size or extension visibility changes. EndRename starts an asynchronous rename and exposes
 * RenameTask so callers can await it, while static ExplorerHelper events refresh the name, the cut
 * state and the recycle bin icon.
 */
using Newtonsoft.Json;
using SuperDesktop.Helpers;
using SuperDesktop.Interop;
using SuperDesktop.Mvvm;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace SuperDesktop.ViewModels
{
    public sealed class ShellItemViewModel : ViewModelBase
    {
        /// <summary>
        /// HRESULT success value; each shell call here is compared against it, so any other code,
        /// including other non-error codes, is treated as failure.
        /// </summary>
        private const int S_OK = 0;
        /// <summary>
        /// Computer and RecycleBin are created once in the static constructor and shared by every
        /// caller.
        /// </summary>
        public static ShellItemViewModel Computer
        {
            get;
        }
        public static ShellItemViewModel RecycleBin
        {
            get;
        }
        /// <summary>
        /// Starts completed, so awaiting it before any rename returns at once; EndRename swaps in a
        /// task that completes when that rename ends, whether it succeeded or not.
        /// </summary>
        [JsonIgnore]
        internal Task RenameTask
        {
            get;
            private set;
        } = Task.CompletedTask;
        /// <summary>
        /// Raised only after a successful Load, outside its try block, so an exception from a
        /// handler reaches the caller of Load instead of being logged.
        /// </summary>
        public event EventHandler Loaded;

        /// <summary>
        /// Filled in the static constructor from the canonical property name; TryGetLinkTargetPath
        /// copies it to a local because GetString takes it by ref.
        /// </summary>
        private static readonly PROPERTYKEY LinkTargetPathKey;
        private static readonly Guid FOLDERID_ComputerFolder = new Guid("0AC0837C-BBF8-452A-850D-79D08E667CA7");
        private static readonly Guid FOLDERID_RecycleBinFolder = new Guid("B7534046-3ECB-4C18-BE4E-64CD4CB7D6AC");
        private static readonly Guid CLSID_Computer = new Guid("20D04FE0-3AEA-1069-A2D8-08002B30309D");
        private static readonly Guid CLSID_RecycleBin = new Guid("645FF040-5081-101B-9F08-00AA002F954E");
        /// <summary>
        /// Matched case-insensitively against the effective extension, so "Tool.lnk" whose target
        /// is "tool.EXE" still counts as executable.
        /// </summary>
        private static readonly string[] ExecuteExtensions = new[] { ".exe", ".bat", ".cmd", ".vbs" };
        /// <summary>
        /// The property key is resolved before anything can call Load; the recycle bin handler
        /// marshals to the app dispatcher, where LoadIcon updates the bound Icon.
        /// </summary>
        static ShellItemViewModel()
        {
            Propsys.PSGetPropertyKeyFromName("System.Link.TargetParsingPath", out LinkTargetPathKey);
            Computer = CreateKnownFolderItem(FOLDERID_ComputerFolder, CLSID_Computer);
            RecycleBin = CreateKnownFolderItem(FOLDERID_RecycleBinFolder, CLSID_RecycleBin);
            ExplorerHelper.RecycleBinIsEmptyChanged += (object sender, bool isEmpty) =>
            {
                // Invoke returns once the async lambda reaches its await, so the event source does
                // not wait out the 100 ms before the icon is re-read.
                Program.CurrentApp.Dispatcher.Invoke(async () =>
                {
                    await Task.Delay(100);
                    RecycleBin.LoadIcon();
                });
            };
        }

        /// <summary>
        /// Owned by this instance: Load releases the previous item before adopting a new one, and
        /// the finalizer releases whatever is left.
        /// </summary>
        private IShellItem shellItem;
        private string displayName;
        private string toolTip;
        /// <summary>
        /// Defaults to 1 so that IconSize alone gives a pixel size before any DpiScale is assigned.
        /// </summary>
        private double dpiScale = 1;
        private int iconSize;
        private bool isListView;
        private Point? desktopDisplayPosition;
        private int positionIndex;
        private BitmapSource icon;
        private BitmapSource linkIcon;
        private bool visible;
        private bool isHovered;
        private bool isSelected;
        private bool isFirstSelected;
        private bool isRenaming;
        private bool isHidden;
        private bool isCutting;
        private bool isLink;
        /// <summary>
        /// Set while a rename is pending, so further EndRename calls return without starting
        /// another one.
        /// </summary>
        private bool renameInProgress;
        public ShellItemViewModel()
        {
            // The static events hold the item weakly, so a dropped item can be collected and its
            // finalizer can release the shell item; each handler then unsubscribes itself.
            var weakSelf = new WeakReference<ShellItemViewModel>(this);
            // Declared null first so that each lambda can refer to itself when it unsubscribes.
            EventHandler onExtensionVisibleChanged = null, onClipboardContentChanged = null;
            onExtensionVisibleChanged = (sender, e) => { if (weakSelf.TryGetTarget(out var item)) item.LoadDisplayName(); else ExplorerHelper.FileExtensionVisibleChanged -= onExtensionVisibleChanged; };
            onClipboardContentChanged = (sender, e) => { if (weakSelf.TryGetTarget(out var item)) item.UpdateCutState(); else ExplorerHelper.ClipboardContentChanged -= onClipboardContentChanged; };
            ExplorerHelper.FileExtensionVisibleChanged += onExtensionVisibleChanged;
            ExplorerHelper.ClipboardContentChanged += onClipboardContentChanged;
        }
        ~ShellItemViewModel()
        {
            ReleaseShellItem();
        }

        public string DisplayName
        {
            get => displayName;
            private set => Set(ref displayName, value);
        }
        public string ToolTip
        {
            get => toolTip;
            private set => Set(ref toolTip, value);
        }
        /// <summary>
        /// Both DpiScale and IconSize call LoadIcon on each assignment; the pixel size is their
        /// product, for example 1.5 × 48 = 72.
        /// </summary>
        public double DpiScale
        {
            get => dpiScale;
            set
            {
                Set(ref dpiScale, value);
                LoadIcon();
            }
        }
        public int IconSize
        {
            get => iconSize;
            set
            {
                Set(ref iconSize, value);
                LoadIcon();
            }
        }
        public bool IsListView
        {
            get => isListView;
            set => Set(ref isListView, value);
        }
        [JsonIgnore]
        public Point? DesktopDisplayPosition
        {
            get => desktopDisplayPosition;
            set => Set(ref desktopDisplayPosition, value);
        }
        public int PositionIndex
        {
            get => positionIndex;
            set => Set(ref positionIndex, value);
        }
        public BitmapSource Icon
        {
            get => icon;
            private set => Set(ref icon, value);
        }
        public BitmapSource LinkIcon
        {
            get => linkIcon;
            private set => Set(ref linkIcon, value);
        }
        /// <summary>
        /// FolderCLSID is set only for the two virtual folders, so only they make the desktop view
        /// whose ID equals ArrangeID reposition its items; Load also sets Visible, but loaded files
        /// have an empty CLSID.
        /// </summary>
        public bool Visible
        {
            get => visible;
            set
            {
                Set(ref visible, value);
                if (FolderCLSID != Guid.Empty)
                    MainViewModel.Instance.DesktopShellViews.FirstOrDefault(x => x.ID == ArrangeID)?.Reposition(false);
            }
        }
        public bool IsHovered
        {
            get => isHovered;
            set => Set(ref isHovered, value);
        }
        public bool IsSelected
        {
            get => isSelected;
            set => Set(ref isSelected, value);
        }
        public bool IsFirstSelected
        {
            get => isFirstSelected;
            set => Set(ref isFirstSelected, value);
        }
        public bool IsRenaming
        {
            get => isRenaming;
            set => Set(ref isRenaming, value);
        }
        public bool IsHidden
        {
            get => isHidden;
            private set => Set(ref isHidden, value);
        }
        public bool IsCutting
        {
            get => isCutting;
            private set => Set(ref isCutting, value);
        }
        public bool IsLink
        {
            get => isLink;
            private set => Set(ref isLink, value);
        }
        /// <summary>
        /// Picks an identity in priority order: the CLSID string for virtual folders, then the file
        /// path, then the display name as the last resort.
        /// </summary>
        public string Key
        {
            get
            {
                if (FolderCLSID != Guid.Empty)
                {
                    return FolderCLSID.ToString();
                }
                else if (!string.IsNullOrWhiteSpace(FilePath))
                {
                    return FilePath;
                }
                return DisplayName;
            }
        }
        public string ArrangeID
        {
            get; set;
        }
        /// <summary>
        /// Non-empty only for the virtual folders, which makes Load return true without touching
        /// them.
        /// </summary>
        public Guid FolderID
        {
            get; private set;
        }
        public Guid FolderCLSID
        {
            get; private set;
        }
        public string FilePath
        {
            get; private set;
        }
        public string Extension
        {
            get; private set;
        }
        public string FileName
        {
            get; private set;
        }
        public string DirectoryName
        {
            get; private set;
        }
        public string LinkTargetPath
        {
            get; private set;
        }
        public bool IsCommonDesktopItem
        {
            get; private set;
        }
        public bool IsFolder
        {
            get; private set;
        }
        public bool IsSystem
        {
            get; private set;
        }
        public bool IsExecute
        {
            get; private set;
        }
        public bool CanRename
        {
            get; private set;
        }
        public bool CanDelete
        {
            get; private set;
        }
        public bool CanCopy
        {
            get; private set;
        }
        public bool CanMove
        {
            get; private set;
        }
        public bool CanLink
        {
            get; private set;
        }
        public long FileSize
        {
            get; private set;
        }
        public string FileType
        {
            get; private set;
        }
        public DateTime ModifiedTime
        {
            get; private set;
        }
        public bool IsDragSource
        {
            get; set;
        }
        public bool IsHitTestText
        {
            get; set;
        }
        [JsonIgnore]
        public bool IsLoaded
        {
            get; private set;
        }

        /// <summary>
        /// Turns a known folder into an ID list and then an IShellItem. The raw pointer reference
        /// and the ID list are freed once the runtime wrapper exists. Only CanLink is set, so every
        /// other capability flag stays false for these items.
        /// </summary>
        private static ShellItemViewModel CreateKnownFolderItem(Guid foldId, Guid clsid)
        {
            IntPtr pIdl;
            Shell32.SHGetKnownFolderIDList(foldId, 0, IntPtr.Zero, out pIdl);
            Shell32.SHCreateItemFromIDList(pIdl, typeof(IShellItem).GUID, out var objShellItemPtr);
            var shellItem = (IShellItem)Marshal.GetObjectForIUnknown(objShellItemPtr);
            Marshal.Release(objShellItemPtr);
            Marshal.FreeCoTaskMem(pIdl);
            var viewModel = new ShellItemViewModel()
            {
                CanLink = true,
                shellItem = shellItem,
                FolderID = foldId,
                FolderCLSID = clsid
            };
            viewModel.LoadDisplayName();
            return viewModel;
        }

        /// <summary>
        /// Returns false for an empty or missing path, for a failed shell lookup and for any
        /// exception, logging each case. Values are gathered into locals first, so a failure before
        /// the assignment block leaves the previous state in place.
        /// </summary>
        public bool Load(string filePath)
        {
            if (FolderID != Guid.Empty)
                return true;

            if (string.IsNullOrWhiteSpace(filePath) || (!File.Exists(filePath) && !Directory.Exists(filePath)))
            {
                DesktopShellViewModel.WriteArrangeDebugLog("ShellItem.Load missing file=" + filePath);
                return false;
            }

            IntPtr objShellItemPtr = IntPtr.Zero;
            IShellItem sourceItem = null;
            try
            {
                int shellItemResult = Shell32.SHCreateItemFromParsingName(
                    filePath,
                    IntPtr.Zero,
                    typeof(IShellItem).GUID,
                    out objShellItemPtr);
                if (shellItemResult != S_OK || objShellItemPtr == IntPtr.Zero)
                {
                    DesktopShellViewModel.WriteArrangeDebugLog(string.Format(
                        "ShellItem.Load SHCreateItemFromParsingName failed file={0}, result={1}",
                        filePath,
                        shellItemResult));
                    return false;
                }

                sourceItem = (IShellItem)Marshal.GetObjectForIUnknown(objShellItemPtr);
                string fileName = Path.GetFileName(filePath);
                string directoryName = Path.GetDirectoryName(filePath);
                string extension = Path.GetExtension(filePath);
                // Requests every attribute used below in one GetAttributes call.
                SFGAO requestedAttrs = SFGAO.CANCOPY | SFGAO.CANMOVE | SFGAO.CANLINK | SFGAO.CANRENAME
                                       | SFGAO.CANDELETE | SFGAO.LINK | SFGAO.HIDDEN | SFGAO.FOLDER;
                // When GetAttributes fails, each GetAttributeFlag call returns its fallback: not a
                // link, hidden taken from the file-system flag, and every capability allowed.
                AttributeLookup attributeLookup = default;
                attributeLookup.Success = sourceItem.GetAttributes(requestedAttrs, out attributeLookup.Attributes) == S_OK;
                bool isLink = GetAttributeFlag(SFGAO.LINK, false, ref attributeLookup);
                // The target is only looked up for items the shell reports as links; for other
                // items it stays null.
                string linkTargetPath = isLink ? TryGetLinkTargetPath(filePath, sourceItem) : null;
                FileAttributes fileAttributes = File.GetAttributes(filePath);
                // A shortcut whose target is a directory counts as a folder, so it gets no
                // FileInfo, a size of 0, an empty FileType, a null Extension and IsExecute false.
                bool isDirectory = Directory.Exists(filePath)
                                   || (!string.IsNullOrWhiteSpace(linkTargetPath) && Directory.Exists(linkTargetPath));

                // The target's extension drives FileType and IsExecute, while Extension keeps the
                // shortcut's own; for example "App.lnk" pointing to "app.exe" gives ".exe" here
                // and ".lnk" in Extension.
                string effectiveExtension = string.IsNullOrWhiteSpace(linkTargetPath)
                    ? extension
                    : Path.GetExtension(linkTargetPath);
                FileInfo fileInfo = isDirectory ? null : new FileInfo(filePath);
                long fileSize = fileInfo?.Length ?? 0L;
                DateTime modifiedTime = isDirectory ? new DirectoryInfo(filePath).LastWriteTime : fileInfo.LastWriteTime;
                string fileType = isDirectory ? string.Empty : AssocQuerier.GetFriendlyDocName(effectiveExtension);
                string shellInfoTip = GetShellObjectInfoTipSafe(filePath);

                // The old item is released before it is replaced, and sourceItem is cleared so the
                // finally block does not release the item this instance now owns.
                ReleaseShellItem();
                shellItem = sourceItem;
                sourceItem = null;
                FilePath = filePath;
                FileName = fileName;
                DirectoryName = directoryName;
                Extension = isDirectory ? null : extension;
                // Compares case-insensitively so that differences in path casing still mark an
                // item as being on the common desktop.
                IsCommonDesktopItem = string.Equals(directoryName, DesktopShellViewModel.CommonDesktopPath, StringComparison.OrdinalIgnoreCase);
                IsLink = isLink;
                LinkTargetPath = linkTargetPath;
                IsFolder = isDirectory;
                IsHidden = GetAttributeFlag(SFGAO.HIDDEN, fileAttributes.HasFlag(FileAttributes.Hidden), ref attributeLookup);
                IsSystem = fileAttributes.HasFlag(FileAttributes.System);
                CanRename = GetAttributeFlag(SFGAO.CANRENAME, true, ref attributeLookup);
                CanDelete = GetAttributeFlag(SFGAO.CANDELETE, true, ref attributeLookup);
                CanCopy = GetAttributeFlag(SFGAO.CANCOPY, true, ref attributeLookup);
                CanMove = GetAttributeFlag(SFGAO.CANMOVE, true, ref attributeLookup);
                CanLink = GetAttributeFlag(SFGAO.CANLINK, true, ref attributeLookup);
                IsExecute = !isDirectory && ExecuteExtensions.Contains(effectiveExtension, StringComparer.OrdinalIgnoreCase);
                FileSize = fileSize;
                ModifiedTime = modifiedTime;
                FileType = fileType;
                ToolTip = shellInfoTip;
                // Both loaders read shellItem and IsLink, so they run only after those are
                // assigned.
                LoadDisplayName();
                LoadIcon();
                IsLoaded = true;
                Visible = true;
                DesktopShellViewModel.WriteArrangeDebugLog(string.Format(
                    "ShellItem.Load ok file={0}, display={1}, extension={2}, isLink={3}, isFolder={4}, isHidden={5}, isSystem={6}, target={7}",
                    filePath,
                    DisplayName,
                    Extension,
                    IsLink,
                    IsFolder,
                    IsHidden,
                    IsSystem,
                    LinkTargetPath));
            }
            catch (Exception ex)
            {
                DesktopShellViewModel.WriteArrangeDebugLog("ShellItem.Load exception file=" + filePath
                    + ", type=" + ex.GetType().FullName
                    + ", message=" + ex.Message);
                return false;
            }
            finally
            {
                // sourceItem is still set only when a failure occurred before the handover; the
                // raw pointer's reference is released on every path because the wrapper holds its
                // own.
                if (sourceItem != null)
                    Marshal.ReleaseComObject(sourceItem);
                if (objShellItemPtr != IntPtr.Zero)
                    Marshal.Release(objShellItemPtr);
            }

            Loaded?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Returns null when the item does not support IShellItem2, when the property read returns
        /// anything but S_OK, or after logging an exception.
        /// </summary>
        private string TryGetLinkTargetPath(string filePath, IShellItem sourceItem)
        {
            try
            {
                if (sourceItem is IShellItem2 targetItem)
                {
                    PROPERTYKEY linkTargetPathKey = LinkTargetPathKey;
                    if (targetItem.GetString(ref linkTargetPathKey, out string targetPath) == S_OK)
                        return targetPath;
                }
            }
            catch (Exception ex)
            {
                DesktopShellViewModel.WriteArrangeDebugLog("ShellItem.Load link target failed file=" + filePath
                    + ", type=" + ex.GetType().FullName
                    + ", message=" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Folders keep their full name, links drop the extension ("Notes.lnk" becomes "Notes"),
        /// and other files keep the full file name.
        /// </summary>
        private static string GetFallbackDisplayName(string filePath, bool isLink)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return null;

            if (Directory.Exists(filePath))
                return Path.GetFileName(filePath);

            return isLink ? Path.GetFileNameWithoutExtension(filePath) : Path.GetFileName(filePath);
        }

        /// <summary>
        /// Logs and returns null on failure so that a tooltip problem never makes Load fail.
        /// </summary>
        private static string GetShellObjectInfoTipSafe(string filePath)
        {
            try
            {
                return ExplorerHelper.GetShellObjectInfoTip(filePath);
            }
            catch (Exception ex)
            {
                DesktopShellViewModel.WriteArrangeDebugLog("ShellItem.Load tooltip failed file=" + filePath
                    + ", type=" + ex.GetType().FullName
                    + ", message=" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Runs at creation, after Load and when extension visibility changes; with no shell item,
        /// a failed call or an exception it falls back to a name built from FilePath.
        /// </summary>
        private void LoadDisplayName()
        {
            try
            {
                if (shellItem != null
                    && shellItem.GetDisplayName(SIGDN.NORMALDISPLAY, out string shellDisplayName) == S_OK)
                {
                    DisplayName = shellDisplayName;
                    return;
                }
            }
            catch (Exception ex)
            {
                DesktopShellViewModel.WriteArrangeDebugLog("ShellItem.LoadDisplayName failed file=" + FilePath
                    + ", type=" + ex.GetType().FullName
                    + ", message=" + ex.Message);
            }
            DisplayName = GetFallbackDisplayName(FilePath, IsLink);
        }

        private void LoadIcon()
        {
            // The cast truncates, so a scale of 1.25 at size 30 gives 37 pixels.
            int dpiIconSize = (int)(dpiScale * iconSize);
            try
            {
                // The shortcut overlay is 67% of the icon size, for example 72 becomes 48, and is
                // only used for shortcuts loaded from files, never for the virtual folders.
                LinkIcon = IsLink && FolderID == Guid.Empty ? IconExtractor.GetLinkIcon((int)(dpiIconSize * 0.67), true) : null;
            }
            catch (Exception ex)
            {
                DesktopShellViewModel.WriteArrangeDebugLog(string.Format(
                    "ShellItem.LoadLinkIcon failed file={0}, size={1}, type={2}, message={3}",
                    FilePath,
                    dpiIconSize,
                    ex.GetType().FullName,
                    ex.Message));
                LinkIcon = null;
            }
            // With no shell item or a size of 0 the previous Icon stays as it is.
            if (shellItem != null && dpiIconSize > 0)
            {
                IntPtr hBmp = IntPtr.Zero;
                try
                {
                    // BIGGERSIZEOK lets the shell return a larger bitmap than requested instead of
                    // failing.
                    int result = ((IShellItemImageFactory)shellItem).GetImage(new SIZE(dpiIconSize, dpiIconSize), SIIGBF.BIGGERSIZEOK, out hBmp);
                    if (result == S_OK && hBmp != IntPtr.Zero)
                    {
                        Icon = Imaging.CreateBitmapSourceFromHBitmap(hBmp, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    }
                    else
                    {
                        DesktopShellViewModel.WriteArrangeDebugLog(string.Format(
                            "ShellItem.LoadIcon failed file={0}, size={1}, result={2}, hBmp={3}",
                            FilePath,
                            dpiIconSize,
                            result,
                            hBmp));
                    }
                }
                catch (Exception ex)
                {
                    DesktopShellViewModel.WriteArrangeDebugLog(string.Format(
                        "ShellItem.LoadIcon exception file={0}, size={1}, type={2}, message={3}",
                        FilePath,
                        dpiIconSize,
                        ex.GetType().FullName,
                        ex.Message));
                }
                finally
                {
                    // The GDI bitmap is deleted on every path once Icon has been built from it.
                    if (hBmp != IntPtr.Zero)
                        Gdi32.DeleteObject(hBmp);
                }
            }
        }
        /// <summary>
        /// IsCutting is true only when the item is movable, the clipboard holds a file list marked
        /// as cut, and that list contains FilePath ignoring case; any clipboard exception clears
        /// it.
        /// </summary>
        private void UpdateCutState()
        {
            try
            {
                IsCutting = CanMove
                    && Clipboard.GetData(DataFormats.FileDrop) is string[] clipbordPaths
                    && ExplorerHelper.ExistsCutFilesOnClipboard()
                    && clipbordPaths.Contains(FilePath, StringComparer.OrdinalIgnoreCase);
            }
            catch { IsCutting = false; }
        }
        /// <summary>
        /// The name is trimmed, and an empty or unchanged name just leaves rename mode.
        /// appendExtension is true for a file whose displayed name lacks its real extension, for
        /// example "Report" with Extension ".txt", and the rename itself runs fire-and-forget.
        /// </summary>
        public void EndRename(string newName)
        {
            if (renameInProgress)
            {
                return;
            }

            newName = newName?.Trim();
            if (!string.IsNullOrEmpty(newName) && newName != DisplayName)
            {
                bool appendExtension = !IsFolder && Extension != Path.GetExtension(DisplayName);
                renameInProgress = true;
                // RunContinuationsAsynchronously keeps code awaiting RenameTask from running
                // inline inside CompleteRenameAsync's finally block.
                var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                RenameTask = completion.Task;
                _ = CompleteRenameAsync(newName, appendExtension, completion);
            }
            else
            {
                IsRenaming = false;
            }
        }

        /// <summary>
        /// The finally block always clears both flags and completes the task with true, so
        /// RenameTask never faults and its result does not tell whether the rename succeeded.
        /// </summary>
        private async Task CompleteRenameAsync(string newName, bool appendExtension, TaskCompletionSource<bool> completion)
        {
            try
            {
                await DesktopShellViewModel.RenameItemAsync(this, newName, appendExtension);
            }
            catch (Exception ex)
            {
                DesktopShellViewModel.WriteArrangeDebugLog("ShellItem.Rename failed file=" + FilePath
                    + ", type=" + ex.GetType().FullName
                    + ", message=" + ex.Message);
            }
            finally
            {
                renameInProgress = false;
                IsRenaming = false;
                completion.TrySetResult(true);
            }
        }

        /// <summary>
        /// Called by Load before it adopts a new item and by the finalizer.
        /// </summary>
        private void ReleaseShellItem()
        {
            if (shellItem != null)
                Marshal.ReleaseComObject(shellItem);
        }

        /// <summary>
        /// Pairs the outcome of GetAttributes with the mask it returned, so each flag lookup can
        /// tell a real false from a failed query.
        /// </summary>
        private struct AttributeLookup
        {
            public bool Success;
            public SFGAO Attributes;
        }

        /// <summary>
        /// Reads the flag only when the lookup succeeded; for example, after a failed lookup,
        /// CANRENAME with a fallback of true yields true.
        /// </summary>
        private static bool GetAttributeFlag(SFGAO flag, bool fallback, ref AttributeLookup lookup)
        {
            return lookup.Success ? lookup.Attributes.HasFlag(flag) : fallback;
        }
    }
}

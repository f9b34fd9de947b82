/*
 * Builds and shows Win32 popup context menus for the desktop and its partitions, and registers or
 * removes the application's verbs in the registry's shell keys. The menus mix the shell's own
 * IContextMenu commands with the application's commands. File-item menus come from
 * CreateFileObjectContextMenu and are shown by ShowForFileObjects. Background menus come from
 * SHCreateDefaultContextMenu in ShowForDirectoryBackground, which filters the shell items, inserts
 * its own submenus and dispatches the returned command ID. Each shown menu is owned by a hidden
 * ShellContextMenuStrip window so shell handlers receive their menu messages, and bitmaps resized
 * by ResizeMenuIcons sit in a static list that is emptied after each menu is destroyed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Netpower.Common.NetpowerDev;
using SuperDesktop.Interop;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;
using SuperDesktop.Views;
using Clipboard = System.Windows.Forms.Clipboard;
using Control = System.Windows.Forms.Control;
using DataFormats = System.Windows.Forms.DataFormats;

namespace SuperDesktop.Helpers;

public static class ShellContextMenu
{
    private const string LogName = "ShellContextMenu";
    private const int S_OK = 0;
    /// <summary>
    /// First command ID passed to QueryContextMenu. The shell numbers its items upward from here,
    /// so a returned ID minus CMD_FIRST is the handler's own command offset.
    /// </summary>
    private const int CMD_FIRST = 1;
    /// <summary>
    /// Highest ID the shell may assign. GetFileMenuVerb rejects IDs outside CMD_FIRST..CMD_LAST.
    /// </summary>
    private const int CMD_LAST = 0xF000;
    private const int WM_INITMENUPOPUP = 0x0117;
    private const int WM_MEASUREITEM = 0x002C;
    private const int WM_DRAWITEM = 0x002B;
    private const int WM_MENUCHAR = 0x0120;
    /// <summary>
    /// Makes TrackPopupMenuEx return the chosen ID, or 0 when the menu is dismissed, instead of
    /// posting WM_COMMAND to the owner window.
    /// </summary>
    private const int TPM_RETURNCMD = 0x0100;
    /// <summary>
    /// Asks GetCommandString for the Unicode canonical verb of a command.
    /// </summary>
    private const uint GCS_VERBW = 4;

    /// <summary>
    /// Prefixes every message with the log name, giving for example
    /// "ShellContextMenu.ShowForFileObjects start ...".
    /// </summary>
    private static void WriteDebugLog(string message)
    {
        DesktopShellViewModel.WriteArrangeDebugLog($"{LogName}.{message}");
    }

    #region 上下文菜单

#pragma warning disable IDE0051 // 删除未使用的私有成员

    /// <summary>
    /// Runs a shell command chosen from a menu that QueryContextMenu filled starting at CMD_FIRST.
    /// The verb fields carry the offset nCmd - CMD_FIRST as an integer instead of a string pointer,
    /// which the shell reads as a command offset; command 17 is sent as offset 16. The directory
    /// and cursor point give the command its working folder and position. Ctrl or Shift, if held at
    /// invocation time, are passed on as CMIC flags.
    /// </summary>
    private static void InvokeCommand(IContextMenu menu, uint nCmd, string dirPath, POINT point)
    {
        var commandInfo = new CMINVOKECOMMANDINFOEX
        {
            cbSize = Marshal.SizeOf<CMINVOKECOMMANDINFOEX>(),
            lpVerb = (nint)(nCmd - CMD_FIRST),
            lpVerbW = (nint)(nCmd - CMD_FIRST),
            lpDirectory = dirPath,
            lpDirectoryW = dirPath,
            nShow = SW.SHOWNORMAL,
            ptInvoke = point,
            fMask = CMIC.UNICODE | CMIC.PTINVOKE,
        };
        if (Control.ModifierKeys.HasFlag(Keys.Control)) commandInfo.fMask |= CMIC.CONTROL_DOWN;
        if (Control.ModifierKeys.HasFlag(Keys.Shift)) commandInfo.fMask |= CMIC.SHIFT_DOWN;
        menu.InvokeCommand(ref commandInfo);
    }

#pragma warning restore IDE0051 // 删除未使用的私有成员

    /// <summary>
    /// Lists the HKCR class keys that describe a path, from most to least specific. An existing
    /// file "a.txt" with a registered ProgID gives ".txt", "SystemFileAssociations\.txt", the
    /// ProgID, the perceived-type key if any, "*" and "AllFileSystemObjects". Without a ProgID,
    /// "Unknown" comes before "*". A file with no extension gets only "Unknown", "*" and
    /// "AllFileSystemObjects". A drive root gives "Drive", an existing directory gives "Folder",
    /// "Directory" and "AllFileSystemObjects", and any other path gives no keys.
    /// </summary>
    private static IEnumerable<RegistryKey?> GetFileObjectClassKeys(string filePath)
    {
        var shellExtensions = new List<string>();

        if (File.Exists(filePath))
        {
            var extension = Path.GetExtension(filePath);
            var unknownAssociation = true;
            if (extension.Length > 0)
            {
                shellExtensions.Add(extension);
                shellExtensions.Add($@"SystemFileAssociations\{extension}");

                // Only a found ProgID clears unknownAssociation; a perceived type alone still
                // leads to "Unknown" being added.
                if (AssocQuerier.TryGetProgID(extension, out var programId))
                {
                    unknownAssociation = false;
                    shellExtensions.Add(programId);
                }

                if (AssocQuerier.TryGetPerceivedType(extension, out var perceivedType))
                {
                    shellExtensions.Add($@"SystemFileAssociations\{perceivedType}");
                }
            }

            if (unknownAssociation)
            {
                shellExtensions.Add("Unknown");
            }

            shellExtensions.Add("*");
            shellExtensions.Add("AllFileSystemObjects");
        }
        else if (Path.GetPathRoot(filePath) == filePath)
        {
            // Tested before Directory.Exists because a root such as "C:\" is also an existing
            // directory. Only an exact match with GetPathRoot counts, so "C:\x" falls through to
            // the directory test.
            shellExtensions.Add("Drive");
        }
        else if (Directory.Exists(filePath))
        {
            shellExtensions.Add("Folder");
            shellExtensions.Add("Directory");
            shellExtensions.Add("AllFileSystemObjects");
        }

        // The query is deferred: keys are opened only when the result is enumerated, each
        // enumeration opens new ones, and whoever enumerates must dispose them. Names with no key
        // under HKCR are dropped, so no null element is ever yielded despite the nullable element
        // type.
        return shellExtensions
                        .Select(x => Registry.ClassesRoot.OpenSubKey(x))
                        .Where(x => x != null);
    }

    /// <summary>
    /// Background class keys: "Directory\Background" always, plus "DesktopBackground" when
    /// isDesktop is true. Like the other key lists, the keys are opened lazily and must be disposed
    /// by the enumerating caller.
    /// </summary>
    private static IEnumerable<RegistryKey?> GetBackgroundClassKeys(bool isDesktop)
    {
        var shellExtensions = new List<string> { @"Directory\Background" };
        if (isDesktop) shellExtensions.Add("DesktopBackground");
        return shellExtensions
                        .Select(x => Registry.ClassesRoot.OpenSubKey(x))
                        .Where(x => x != null);
    }

    /// <summary>
    /// Known-folder class keys: the generic "Folder" key and the folder's own key, formatted with
    /// braces as "CLSID\{guid}".
    /// </summary>
    private static IEnumerable<RegistryKey?> GetKnownFolderClassKeys(Guid clsid)
    {
        var shellExtensions = new List<string> { "Folder", $@"CLSID\{clsid:B}" };
        return shellExtensions
                        .Select(x => Registry.ClassesRoot.OpenSubKey(x))
                        .Where(x => x != null);
    }

    /// <summary>
    /// Activates the COM class as an IExplorerCommand and copies its title, tooltip and state into
    /// a menu item, passing no shell item array to any call. The item is enabled only when the
    /// state equals State.Enabled exactly. The click handler captures the command object, so the
    /// object lives as long as the item and Invoke runs at click time. Failed activation or a
    /// failed interface cast throws; TryCreateMenuItemFromCLSID turns that into null.
    /// </summary>
    private static ToolStripItem CreateMenuItemFromCLSID(Guid clsid)
    {
        var cmd = (IExplorerCommand)Activator.CreateInstance(Type.GetTypeFromCLSID(clsid))!;
        cmd.GetTitle(IntPtr.Zero, out var title);
        cmd.GetToolTip(IntPtr.Zero, out var infotip);
        cmd.GetState(IntPtr.Zero, true, out var state);
        var item = new ToolStripMenuItem
        {
            Text = title,
            ToolTipText = infotip,
            Enabled = state == (uint)State.Enabled,
        };
        item.Click += (s, e) => cmd.Invoke(IntPtr.Zero, null);
        return item;
    }

    /// <summary>
    /// Any failure is logged under logName and returned as null, so callers can fall back to a
    /// placeholder instead of losing the whole menu.
    /// </summary>
    private static ToolStripItem? TryCreateMenuItemFromCLSID(Guid clsid, string logName)
    {
        try
        {
            return CreateMenuItemFromCLSID(clsid);
        }
        catch (Exception ex)
        {
            WriteDebugLog($"{logName} failed, type={ex.GetType().FullName}, message={ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// 创建撤销菜单项
    /// </summary>
    public static ToolStripItem? CreateUndoMenuItem()
    {
        // Never returns null: if the undo command cannot be created, a disabled fallback item is
        // returned. Otherwise the tooltip is tested against the Undo pattern with each
        // FileOperations key put in place of "%s". The first match sets the text to UndoWithHotKey
        // with that operation's short name. With no match, the tooltip itself becomes the text,
        // followed by the "(&U)" accelerator and the Ctrl+Z hint. The patterns are regular
        // expressions, so characters in the localized texts act as regex syntax.
        var item = TryCreateMenuItemFromCLSID(CLSID_UndoCommand, nameof(CreateUndoMenuItem));
        if (item == null)
        {
            return new ToolStripMenuItem("撤销(&U)\tCtrl+Z")
            {
                Enabled = false,
            };
        }
        var exists = false;
        foreach (var fileOperation in FileOperations)
        {
            if (Regex.IsMatch(item.ToolTipText, LocalizedString.Undo.Replace("%s", fileOperation.Key)))
            {
                item.Text = LocalizedString.UndoWithHotKey.Replace("%s", fileOperation.Value);
                exists = true;
                break;
            }
        }
        if (!exists)
        {
            item.Text = item.ToolTipText + "(&U)\tCtrl+Z";
        }
        return item;
    }

    /// <summary>
    /// 创建恢复菜单项
    /// </summary>
    public static ToolStripItem? CreateRedoMenuItem()
    {
        // Same steps as CreateUndoMenuItem, using the Redo patterns, the "(&R)" accelerator and
        // the Ctrl+Y hint; it also never returns null.
        var item = TryCreateMenuItemFromCLSID(CLSID_RedoCommand, nameof(CreateRedoMenuItem));
        if (item == null)
        {
            return new ToolStripMenuItem("恢复(&R)\tCtrl+Y")
            {
                Enabled = false,
            };
        }
        var exists = false;
        foreach (var fileOperation in FileOperations)
        {
            if (Regex.IsMatch(item.ToolTipText, LocalizedString.Redo.Replace("%s", fileOperation.Key)))
            {
                item.Text = LocalizedString.RedoWithHotKey.Replace("%s", fileOperation.Value);
                exists = true;
                break;
            }
        }
        if (!exists)
        {
            item.Text = item.ToolTipText + "(&R)\tCtrl+Y";
        }
        return item;
    }

    /// <summary>
    /// Class IDs activated through TryCreateMenuItemFromCLSID to build the undo and redo items.
    /// </summary>
    private static readonly Guid CLSID_UndoCommand = new("0DBD7044-8EA5-4573-A924-FE8565CCE18F");
    private static readonly Guid CLSID_RedoCommand = new("1CC6B704-D0F5-4dc3-A521-13620D89E8BC");

    /// <summary>
    /// 创建粘贴菜单项组
    /// </summary>
    public static List<ToolStripItem> CreatePasteMenuItems(string dirPath)
    {
        // Builds zero, one or two items from the clipboard. There are none unless the clipboard
        // holds a FileDrop string array. When it does, "Paste" goes at index 0, and "Paste
        // shortcut" goes at index 1 only when ExistsCutFilesOnClipboard reports no cut files.
        // ShowForDirectoryBackground relies on these two indices. Any clipboard exception is
        // swallowed, returning what was built so far. The shortcut handler keeps the paths read
        // now; the paste handler only keeps dirPath.
        var result = new List<ToolStripItem>();
        object data;
        try
        {
            data = Clipboard.GetData(DataFormats.FileDrop);
            if (data is string[] filePaths)
            {
                result.Add(new ToolStripMenuItem("粘贴(&P)"));
                result[0].Click += (s, e) => ExplorerHelper.PasteFilesFromClipboard(dirPath);
                if (!ExplorerHelper.ExistsCutFilesOnClipboard())
                {
                    result.Add(new ToolStripMenuItem("粘贴快捷方式(&S)"));
                    result[1].Click += (s, e) => ExplorerHelper.CreateShortcuts(filePaths, dirPath);
                }
            }
        }
        catch { }
        return result;
    }

    /// <summary>
    /// Maps each localized "...WithName" text, which is put in place of "%s" in the Undo and Redo
    /// patterns, to the short operation name used in the hotkey texts. Lookups run in enumeration
    /// order and stop at the first match.
    /// </summary>
    private static readonly Dictionary<string, string> FileOperations = new()
    {
        { LocalizedString.MoveWithName, LocalizedString.Move},
        { LocalizedString.CopyWithName, LocalizedString.Copy},
        { LocalizedString.DeleteWithName, LocalizedString.Delete},
        { LocalizedString.RenameWithName, LocalizedString.Rename},
        { LocalizedString.CreateNewWithName, LocalizedString.CreateNew},
    };

    /// <summary>
    /// Class ID for the main box's show-extension command; its item is clicked when
    /// IS_SHOW_EXTCLASS_MENU_ITEM is chosen.
    /// </summary>
    private static readonly Guid CLSID_ShowExtensionCommand = new("4AC6C205-2853-4BF5-B47C-919A42A48A16");

    /// <summary>
    /// Invisible window used as the owner of each TrackPopupMenuEx call in this class. Popup-init,
    /// measure, draw and menu-char messages sent to the owner are forwarded to the attached
    /// IContextMenu2 or IContextMenu3, so handler items that are filled or drawn on demand can
    /// work. Callers construct it with null, attach the shell menu once it exists, and detach
    /// before releasing that menu themselves.
    /// </summary>
    private sealed class ShellContextMenuStrip : NativeWindow
    {
        /// <summary>
        /// The menu that receives forwarded messages. It is null until Attach is called and is set
        /// back to null by callers before they release the object.
        /// </summary>
        private IContextMenu contextMenu = null!;

        public ShellContextMenuStrip(IContextMenu menu)
        {
            // The handle exists from construction, so it can be passed as the owner hwnd before
            // the shell menu is created.
            CreateHandle(new CreateParams());
            contextMenu = menu;
        }

        public void Attach(IContextMenu menu) => contextMenu = menu;

        /// <summary>
        /// Releases the COM object only if one is still attached. The show methods detach before
        /// releasing, so the same object is not released twice.
        /// </summary>
        ~ShellContextMenuStrip()
        {
            if (contextMenu != null)
            {
                Marshal.ReleaseComObject(contextMenu);
            }
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // An S_OK from HandleMenuMsg means the handler processed the message, so default
                // processing is skipped; any other result falls through to base.WndProc.
                case WM_INITMENUPOPUP or WM_DRAWITEM or WM_MEASUREITEM:
                    if (contextMenu is IContextMenu2 contextMenu2 &&
                        contextMenu2.HandleMenuMsg((uint)m.Msg, m.WParam, m.LParam) == S_OK)
                        return;
                    break;
                // WM_MENUCHAR needs an LRESULT back. A zeroed, pointer-sized native buffer
                // receives it from HandleMenuMsg2 and is copied into m.Result. The buffer is freed
                // whether or not the handler succeeds.
                case WM_MENUCHAR:
                    if (contextMenu is IContextMenu3 contextMenu3)
                    {
                        var resultPointer = Marshal.AllocHGlobal(IntPtr.Size);
                        try
                        {
                            Marshal.WriteIntPtr(resultPointer, IntPtr.Zero);
                            if (contextMenu3.HandleMenuMsg2((uint)m.Msg, m.WParam, m.LParam, resultPointer) == S_OK)
                            {
                                m.Result = Marshal.ReadIntPtr(resultPointer);
                                return;
                            }
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(resultPointer);
                        }
                    }
                    break;
            }
            base.WndProc(ref m);
        }
    }

    /// <summary>
    /// Returns the one directory that holds every path, or null. The comparison ignores case and
    /// the result keeps the first path's spelling. It returns null when the parents differ, when
    /// any path has no parent (a root), or when the sequence is empty. Paths are made absolute
    /// first, so relative ones resolve against the current directory. Example: "C:\a\x.txt" and
    /// "C:\A\y.txt" give "C:\a", and adding "D:\z.txt" gives null. Null input or a blank path
    /// throws.
    /// </summary>
    internal static string? GetCommonFileParent(IEnumerable<string> filePaths)
    {
        if (filePaths == null) throw new ArgumentNullException(nameof(filePaths));
        string? parent = null;
        var hasAny = false;
        foreach (var filePath in filePaths)
        {
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("A file path is required.", nameof(filePaths));
            var fileParent = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (string.IsNullOrEmpty(fileParent)) return null;
            if (!hasAny) { parent = fileParent; hasAny = true; }
            else if (!string.Equals(parent, fileParent, StringComparison.OrdinalIgnoreCase)) return null;
        }
        return parent;
    }

    /// <summary>
    /// Builds the shell IContextMenu for a selection; the caller owns the result and must release
    /// it. With a known-folder ID, it uses that folder's absolute ID list under the desktop folder
    /// and ignores filePaths. Otherwise, if all files share a parent, it binds that folder and
    /// parses each name relative to it; if they don't, it parses full paths against the desktop
    /// folder. All items go to one GetUIObjectOf call on the chosen parent, so the menu covers the
    /// whole selection, and any failing HRESULT throws.
    /// </summary>
    internal static IContextMenu? CreateFileObjectContextMenu(string[] filePaths, Guid knownFolderId, IntPtr owner)
    {
        if (filePaths == null) throw new ArgumentNullException(nameof(filePaths));
        if (knownFolderId == Guid.Empty && filePaths.Length == 0) throw new ArgumentException("At least one file is required.", nameof(filePaths));
        var parent = knownFolderId == Guid.Empty ? GetCommonFileParent(filePaths) : null;
        IShellFolder? desktopFolder = null;
        IShellFolder? parentFolder = null;
        var parentPidl = IntPtr.Zero;
        var parentFolderPointer = IntPtr.Zero;
        var menuPointer = IntPtr.Zero;
        // One ID-list slot per file, or one slot for the known folder. Slots stay zero until
        // filled, so cleanup frees only the lists parsed before any failure.
        var items = new IntPtr[knownFolderId == Guid.Empty ? filePaths.Length : 1];
        try
        {
            Marshal.ThrowExceptionForHR(Shell32.SHGetDesktopFolder(out desktopFolder));
            if (desktopFolder == null) throw new InvalidOperationException("The desktop shell folder is unavailable.");
            parentFolder = desktopFolder;
            if (parent != null)
            {
                Marshal.ThrowExceptionForHR(Shell32.SHParseDisplayName(parent, IntPtr.Zero,
                    out parentPidl, 0, out _));
                Marshal.ThrowExceptionForHR(Shell32.SHBindToObject(desktopFolder, parentPidl,
                    IntPtr.Zero, typeof(IShellFolder).GUID, out parentFolderPointer));
                if (parentFolderPointer == IntPtr.Zero) throw new InvalidOperationException("The parent shell folder is unavailable.");
                // The RCW holds its own reference, so the raw pointer is released separately in
                // finally.
                parentFolder = (IShellFolder)Marshal.GetObjectForIUnknown(parentFolderPointer);
            }
            if (knownFolderId != Guid.Empty)
                Marshal.ThrowExceptionForHR(Shell32.SHGetKnownFolderIDList(knownFolderId, 0,
                    IntPtr.Zero, out items[0]));
            else
            {
                for (var index = 0; index < filePaths.Length; ++index)
                {
                    // With a bound parent, each file is parsed by name only, which gives an ID
                    // list relative to that folder as GetUIObjectOf on it expects. Without a
                    // parent, full paths give absolute lists under the desktop.
                    var itemResult = parent == null
                        ? Shell32.SHParseDisplayName(filePaths[index], IntPtr.Zero,
                            out items[index], 0, out _)
                        : parentFolder.ParseDisplayName(owner, IntPtr.Zero,
                            Path.GetFileName(filePaths[index]), out _, out items[index], out _);
                    Marshal.ThrowExceptionForHR(itemResult);
                }
            }
            Marshal.ThrowExceptionForHR(parentFolder.GetUIObjectOf(owner, (uint)items.Length, items,
                typeof(IContextMenu).GUID, IntPtr.Zero, out menuPointer));
            if (menuPointer == IntPtr.Zero) throw new InvalidOperationException("The shell context menu is unavailable.");
            return (IContextMenu)Marshal.GetObjectForIUnknown(menuPointer);
        }
        finally
        {
            // Runs on success and failure alike. Raw pointers get Release because the RCWs keep
            // their own references. The parent RCW is released unless it is the desktop folder,
            // which is released right after, so no RCW is released twice. Every ID list is freed
            // with the COM allocator.
            if (menuPointer != IntPtr.Zero) Marshal.Release(menuPointer);
            if (parentFolderPointer != IntPtr.Zero) Marshal.Release(parentFolderPointer);
            if (parentFolder != null && !ReferenceEquals(parentFolder, desktopFolder)) Marshal.ReleaseComObject(parentFolder);
            if (desktopFolder != null) Marshal.ReleaseComObject(desktopFolder);
            if (parentPidl != IntPtr.Zero) Marshal.FreeCoTaskMem(parentPidl);
            foreach (var item in items)
            {
                if (item != IntPtr.Zero) Marshal.FreeCoTaskMem(item);
            }
        }
    }

    /// <summary>
    /// Returns the canonical verb of a shell command ID, such as "delete" or "rename", or null.
    /// Null comes back when the ID is outside CMD_FIRST..CMD_LAST or when the handler gives no
    /// verb. The handler is asked about offset commandId - CMD_FIRST, matching how QueryContextMenu
    /// numbered the items. A non-S_OK result and a COMException are both logged and turned into
    /// null, so callers can compare the result without catching.
    /// </summary>
    internal static string? GetFileMenuVerb(IContextMenu menu, uint commandId)
    {
        if (menu == null) throw new ArgumentNullException(nameof(menu));
        // Filters out 0 and large IDs such as the (uint)-1 that GetMenuItemID reports for a
        // submenu, before the handler is called.
        if (commandId < CMD_FIRST || commandId > CMD_LAST) return null;
        try
        {
            var verb = new StringBuilder(256);
            var result = menu.GetCommandString((UIntPtr)(commandId - CMD_FIRST), GCS_VERBW,
                IntPtr.Zero, verb, verb.Capacity);
            if (result == S_OK) return verb.ToString();
            WriteDebugLog($"GetFileMenuVerb unavailable command={commandId}, result={result}");
        }
        catch (COMException exception)
        {
            WriteDebugLog($"GetFileMenuVerb failed command={commandId}, result={exception.ErrorCode}");
        }
        return null;
    }

    /// <summary>
    /// Deletes every top-level item whose canonical verb equals verb, ignoring case; submenus are
    /// not searched. Positions are walked from last to first, so deleting by position never shifts
    /// an item that has not been visited yet.
    /// </summary>
    internal static void RemoveFileMenuCommand(IContextMenu menu, IntPtr handle, string verb)
    {
        if (menu == null) throw new ArgumentNullException(nameof(menu));
        if (string.IsNullOrWhiteSpace(verb)) throw new ArgumentException("A canonical verb is required.", nameof(verb));
        for (var index = User32.GetMenuItemCount(handle) - 1; index >= 0; --index)
        {
            var id = User32.GetMenuItemID(handle, (uint)index);
            if (string.Equals(GetFileMenuVerb(menu, id), verb, StringComparison.OrdinalIgnoreCase))
                User32.DeleteMenu(handle, (uint)index, MF.BYPOSITION);
        }
    }

    /// <summary>
    /// Shows the shell menu for the view's selected items at the cursor and runs the chosen
    /// command. Nothing is shown for an empty selection, or for several items when any of them is a
    /// known folder. Rename on one renamable item starts the view's inline rename, and Properties
    /// on the Computer item opens the system properties dialog. Every other command goes to the
    /// shell, with the common parent or the view's directory as working folder, and all exceptions
    /// are logged and swallowed.
    /// </summary>
    public static void ShowForFileObjects(ShellViewModel view)
    {
        if (view == null) throw new ArgumentNullException(nameof(view));
        var items = view.SelectedItems.ToArray();
        if (items.Length == 0) return;
        if (items.Length > 1 && items.Any(x => x.FolderID != Guid.Empty)) return;
        // The first item decides the known-folder case and is the item tested for CanRename and
        // for being Computer; for a single known folder, filePaths ends up empty.
        var item = items[0];
        var filePaths = items.Where(x => x.FolderID == Guid.Empty)
            .Select(x => x.FilePath).ToArray();
        var menu = IntPtr.Zero;
        IContextMenu? contextMenu = null;
        ShellContextMenuStrip? owner = null;
        try
        {
            var actualParent = item.FolderID == Guid.Empty ? GetCommonFileParent(filePaths) : null;
            WriteDebugLog($"ShowForFileObjects start title={view.Title}, count={items.Length}, actualParent={actualParent}, desktopNamespace={actualParent == null}, process64={Environment.Is64BitProcess}");
            // The owner must exist before the menu so its handle can reach GetUIObjectOf; the menu
            // is attached right after, so forwarded messages find it.
            owner = new ShellContextMenuStrip(null!);
            contextMenu = CreateFileObjectContextMenu(filePaths, item.FolderID, owner.Handle);
            owner.Attach(contextMenu);
            menu = User32.CreatePopupMenu();
            if (menu == IntPtr.Zero)
                throw new Win32Exception();
            User32.GetCursorPos(out var point);
            // EXPLORE and ITEMMENU request the item menu. CANRENAME is offered only for one
            // renamable item, and holding Shift adds extended verbs.
            var flags = CMF.EXPLORE | CMF.ITEMMENU;
            if (items.Length == 1 && item.CanRename) flags |= CMF.CANRENAME;
            if (Control.ModifierKeys.HasFlag(Keys.Shift)) flags |= CMF.EXTENDEDVERBS;
            Marshal.ThrowExceptionForHR(contextMenu.QueryContextMenu(menu, 0, CMD_FIRST, CMD_LAST, flags));
            // Removes every top-level "delete" command before display when the first item is
            // Computer.
            if (item == ShellItemViewModel.Computer) RemoveFileMenuCommand(contextMenu, menu, "delete");
            ResizeMenuIcons(menu);
            var command = User32.TrackPopupMenuEx(menu, TPM_RETURNCMD, point.X, point.Y, owner.Handle, IntPtr.Zero);
            if (command != 0)
            {
                var verb = GetFileMenuVerb(contextMenu, command);
                WriteDebugLog($"ShowForFileObjects selected id={command}, verb={verb}");
                if (items.Length == 1 && item.CanRename && string.Equals(verb,
                    "rename", StringComparison.OrdinalIgnoreCase)) view.BeginRename();
                else if (item == ShellItemViewModel.Computer && string.Equals(verb,
                    "properties", StringComparison.OrdinalIgnoreCase))
                    ExplorerHelper.ShowSystemPropertiesDialog();
                else InvokeCommand(contextMenu, command, actualParent ?? view.DirectoryPath, point);
            }
        }
        catch (Exception exception)
        {
            WriteDebugLog($"ShowForFileObjects exception, type={exception.GetType().FullName}, message={exception.Message}");
        }
        finally
        {
            // The menu is destroyed before its resized bitmaps are deleted. The owner is detached
            // before its handle is destroyed and the menu is released, so the owner's finalizer
            // has nothing left to release.
            if (menu != IntPtr.Zero) User32.DestroyMenu(menu);
            DeleteResizedMenuBitmaps();
            if (owner != null)
            {
                owner.Attach(null!);
                owner.DestroyHandle();
            }
            if (contextMenu != null) Marshal.ReleaseComObject(contextMenu);
        }
    }

    /// <summary>
    /// Shows the background menu for a view's directory and runs the chosen ID. It holds the
    /// shell's background commands, filtered, plus the application's options, view and sort
    /// submenus, refresh, paste and undo/redo inserted at the top. If the shell part cannot be
    /// built, the menu still shows with only the application's items. Every handle, bitmap, COM
    /// object, registry key and helper item created here is freed in finally, and any exception is
    /// logged and swallowed.
    /// </summary>
    public static void ShowForDirectoryBackground(ShellViewModel view)
    {
        IShellFolder? desktopFolder = null;
        IShellFolder? shellFolder = null;
        var pIDL = IntPtr.Zero;
        var pExplorerMenu = IntPtr.Zero;
        var pNewMenu = IntPtr.Zero;
        var pPopupMenu = IntPtr.Zero;
        var pOptions = IntPtr.Zero;
        var pView = IntPtr.Zero;
        var pSort = IntPtr.Zero;
        var pBmp = IntPtr.Zero;
        var folderClasses = new List<RegistryKey?>();
        ToolStripItem? undoItem = null;
        ToolStripItem? redoItem = null;
        ToolStripItem? showExtensionItem = null;
        List<ToolStripItem>? pasteItems = null;

        // The group that contains the view, or null when none does; the partition commands act on
        // it.
        var group = MainViewModel.Instance.Groups.FirstOrDefault(x => x.ShellViews.Contains(view));
        var liveDesktopViews = Program.CurrentApp.Windows.OfType<LiveDesktopView>().ToList();
        // Captured before any change, so choosing the sort field that is already active can be
        // detected after the switch.
        var defaultSortMode = view.SortMode;
        POINT point = new();
        IContextMenu? contextMenu = null;
        ShellContextMenuStrip? owner = null;
        // Record which submenus were inserted into pExplorerMenu. An inserted popup is destroyed
        // with its parent, so finally destroys only the submenus never inserted.
        bool addedOptionsMenu = false, addedViewMenu = false, addedSortMenu = false;
        // Reused for the checked view item, then the checked sort items, then the chosen command
        // ID.
        uint radioIndex = 0;

        try
        {
            WriteDebugLog($"ShowForDirectoryBackground start title={view.Title}, id={view.ID}, isMainBox={view.IsMainBox}, dir={view.DirectoryPath}");
            pExplorerMenu = User32.CreatePopupMenu();
            pOptions = User32.CreatePopupMenu();
            pView = User32.CreatePopupMenu();
            pSort = User32.CreatePopupMenu();
            User32.GetCursorPos(out point);

            owner = new ShellContextMenuStrip(null!);

            try
            {
                // On success, the desktop folder, the directory's folder and its ID list are owned
                // here and freed in finally.
                if (ExplorerHelper.TryGetShellFolderAndPidl(view.DirectoryPath, out desktopFolder, out shellFolder, out pIDL))
                {

                    // The opened class keys stay in folderClasses until finally, which disposes
                    // them only after the shell menu is released. Their raw handles are copied
                    // into an array that is pinned, so aKeys can point at it during
                    // SHCreateDefaultContextMenu.
                    folderClasses.AddRange(GetBackgroundClassKeys(view.IsMainBox));
                    var folderClassHandles = folderClasses.Select(x => x.Handle.DangerousGetHandle()).ToArray();
                    var pinnedFolderClasses = default(GCHandle);
                    try
                    {
                        // With no keys, nothing is pinned and the structure passes cKeys 0 with a
                        // zero aKeys.
                        if (folderClassHandles.Length > 0)
                            pinnedFolderClasses = GCHandle.Alloc(folderClassHandles, GCHandleType.Pinned);
                        var defaultContextMenu = new DEFCONTEXTMENU
                        {
                            hwnd = owner.Handle,
                            psf = shellFolder,
                            pidlFolder = pIDL,
                            cKeys = (uint)folderClassHandles.Length,
                            aKeys = pinnedFolderClasses.IsAllocated ? pinnedFolderClasses.AddrOfPinnedObject() : IntPtr.Zero,
                        };
                        var result = Shell32.SHCreateDefaultContextMenu(ref defaultContextMenu,
                            typeof(IContextMenu).GUID, out var part);
                        if (result == S_OK && part != IntPtr.Zero)
                        {
                            // The raw pointer is released at once because the RCW keeps its own
                            // reference. The menu is then attached so the owner forwards its
                            // messages.
                            contextMenu = (IContextMenu)Marshal.GetObjectForIUnknown(part);
                            Marshal.Release(part);
                            owner.Attach(contextMenu);
                            // NODEFAULT asks for no default item, and Shift adds extended verbs.
                            // Shell items receive IDs from CMD_FIRST up to CMD_LAST. A failing
                            // HRESULT is only logged, and whatever items were added are kept.
                            var flags = CMF.NODEFAULT;
                            if (Control.ModifierKeys.HasFlag(Keys.Shift)) flags |= CMF.EXTENDEDVERBS;
                            var shellResult = contextMenu.QueryContextMenu(pExplorerMenu, 0, CMD_FIRST, CMD_LAST, flags);
                            if (shellResult < 0) WriteDebugLog($"ShowForDirectoryBackground QueryContextMenu failed, result={shellResult}");
                            ResizeMenuIcons(pExplorerMenu);
                        }
                        else
                        {
                            WriteDebugLog($"ShowForDirectoryBackground SHCreateDefaultContextMenu failed, result={result}, pMenu={part}");
                        }
                    }
                    finally
                    {
                        if (pinnedFolderClasses.IsAllocated) pinnedFolderClasses.Free();
                    }
                }
                else
                {
                    WriteDebugLog("ShowForDirectoryBackground TryGetShellFolderAndPidl failed");
                }
            }
            catch (Exception ex)
            {
                // On any failure the shell menu and its owner are dropped; a fresh owner is
                // created next, so the menu still opens with only the application's items.
                WriteDebugLog($"ShowForDirectoryBackground shell menu failed, type={ex.GetType().FullName}, message={ex.Message}");
                owner?.Attach(null!);
                owner?.DestroyHandle();
                if (contextMenu != null) Marshal.ReleaseComObject(contextMenu);
                contextMenu = null;
                owner = null;
            }

            if (owner == null) owner = new ShellContextMenuStrip(null!);

            // 删除系统菜单项
            var blockIndex = true;
            // Cleans the shell items in one pass. Items whose text contains any listed text or
            // LocalizedString.GrantAccess are deleted. A separator is deleted while blockIndex is
            // true, meaning at the top or right after another separator, so the removals leave no
            // leading or doubled separators. Example: [listed item, separator, Paste] deletes the
            // item, revisits position 0, then deletes the separator. After each deletion the index
            // and count step back so the item that moved into that position is checked; at
            // position 0 the decrement wraps and the loop's increment brings it back to 0.
            var text = new StringBuilder(256);
            var menuCount = User32.GetMenuItemCount(pExplorerMenu);
            for (uint shellIndex = 0; shellIndex < menuCount; shellIndex++)
            {
                if (User32.GetMenuString(pExplorerMenu, shellIndex, text, text.Capacity, MF.BYPOSITION) > 0)
                {
                    var itemText = text.ToString();
                    if (new[] { "桌面整理", "整理桌面", "小智桌面", "桌面分区", "换壁纸", "桌面主题", "壁纸中心", "小智壁纸", LocalizedString.GrantAccess }.Any(itemText.Contains))
                    {
                        User32.DeleteMenu(pExplorerMenu, shellIndex, MF.BYPOSITION);
                        shellIndex--;
                        menuCount--;
                    }
                    else
                    {
                        blockIndex = false;
                        // The first item whose text equals LocalizedString.ShellNew exactly is
                        // taken as the New submenu; its handle later marks chosen IDs as New
                        // commands.
                        if (itemText == LocalizedString.ShellNew && pNewMenu == IntPtr.Zero)
                        {
                            // 记录“新建”子菜单的句柄
                            pNewMenu = User32.GetSubMenu(pExplorerMenu, shellIndex);
                        }
                    }
                }
                else
                {
                    // Items without text are tested for the separator type; any other non-text
                    // item just resets blockIndex to false.
                    var itemInfo = new MENUITEMINFO { cbSize = Marshal.SizeOf<MENUITEMINFO>(), fMask = MIIM.TYPE };
                    if (User32.GetMenuItemInfo(pExplorerMenu, shellIndex, byPosition: true, ref itemInfo))
                    {
                        var isSeparator = itemInfo.fType.HasFlag(MF.SEPARATOR);
                        if (blockIndex && isSeparator)
                        {
                            User32.DeleteMenu(pExplorerMenu, shellIndex, MF.BYPOSITION);
                            shellIndex--;
                            menuCount--;
                        }
                        blockIndex = isSeparator;
                    }
                }
            }

            // 插入软件菜单项
            addedOptionsMenu = User32.InsertMenu(pExplorerMenu, 0, MF.BYPOSITION | MF.POPUP, pOptions, $"{App.Config.ProductName}(&S)");
            // With the options popup at position 0, these inserts put view at 1, sort at 2,
            // refresh at 3 and a separator at 4, ahead of the remaining shell items. The results
            // record which popups pExplorerMenu now owns.
            addedViewMenu = User32.InsertMenu(pExplorerMenu, 1, MF.BYPOSITION | MF.POPUP, pView, LanguageHelper.GetResourceValue("View"));
            addedSortMenu = User32.InsertMenu(pExplorerMenu, 2, MF.BYPOSITION | MF.POPUP, pSort, LanguageHelper.GetResourceValue("SortWay"));

            // 插入分隔线和 刷新 菜单项
            User32.InsertMenu(pExplorerMenu, 3, MF.BYPOSITION, REFRESH_MENU_ITEM, LanguageHelper.GetResourceValue("Refresh"));
            User32.InsertMenu(pExplorerMenu, 4, MF.BYPOSITION | MF.SEPARATOR, 0, null);

            // 插入撤销、恢复 菜单项
            undoItem = CreateUndoMenuItem();
            // Both helpers always return an item, disabled when the shell command is unavailable,
            // so Enabled decides below whether each one is inserted.
            redoItem = CreateRedoMenuItem();

            //插入粘贴菜单项：仅在剪贴板包含文件时填充
            pasteItems = CreatePasteMenuItems(view.DirectoryPath);
            // Paste items go at positions 4 and 5, pushing the separator down, and undo and redo
            // go at 4 and 5 plus the paste count. Example with both paste items and both commands
            // enabled: refresh 3, paste 4, paste shortcut 5, undo 6, redo 7, separator 8. Disabled
            // items, including the fallbacks, are left out.
            if (pasteItems.Count > 0)
            {
                User32.InsertMenu(pExplorerMenu, 4, MF.BYPOSITION, PASTE_MENU_ITEM, pasteItems[0].Text);
                if (pasteItems.Count == 2)
                    User32.InsertMenu(pExplorerMenu, 5, MF.BYPOSITION, PASTE_SHORTCUT_MENU_ITEM, pasteItems[1].Text);
            }
            if (undoItem.Enabled)
                User32.InsertMenu(pExplorerMenu, (uint)(4 + pasteItems.Count), MF.BYPOSITION, UNDO_MENU_ITEM, undoItem.Text);
            if (redoItem.Enabled)
                User32.InsertMenu(pExplorerMenu, (uint)(5 + pasteItems.Count), MF.BYPOSITION, REDO_MENU_ITEM, redoItem.Text);

            // 为“当前软件”菜单项添加图标
            try
            {
                // Gives the options popup at position 0 the executable's first icon at small-icon
                // size. GetHbitmap fills transparent pixels with the given color. The handle is
                // deleted in finally, and any failure just leaves the item without an icon.
                using var bmp = IconExtractor.GetIconBitmap(Application.ExecutablePath, 0, SystemInformation.SmallIconSize.Width);
                pBmp = bmp.GetHbitmap(Color.Red);
                if (pBmp != IntPtr.Zero)
                {
                    var itemInfo = new MENUITEMINFO { hbmpItem = pBmp, fMask = MIIM.BITMAP, cbSize = Marshal.SizeOf<MENUITEMINFO>() };
                    User32.SetMenuItemInfo(pExplorerMenu, 0, byPosition: true, ref itemInfo);
                }
            }
            catch { }

            // 填充当前软件主菜单
            User32.AppendMenu(pOptions, MF.BYCOMMAND, CREATE_NEW_PARTITION_MENU_ITEM, LanguageHelper.GetResourceValue("CreateDesktopPartition"));
            // The options submenu. Every view gets create-partition and create-shortcut-folder.
            // The main box adds display toggles, arrange commands, wallpaper commands and exit; a
            // partition instead gets dissolve commands.
            User32.AppendMenu(pOptions, MF.BYCOMMAND, CREATE_NEW_FOLDER_MENU_ITEM, LanguageHelper.GetResourceValue("CreateShortcutFolder"));
            User32.AppendMenu(pOptions, MF.SEPARATOR, 0, null);

            if (view.IsMainBox)
            {
                User32.AppendMenu(pOptions, MF.BYCOMMAND, IS_DOUBLECLICK_HIDE_ICON_MENU_ITEM, LanguageHelper.GetResourceValue("DoubleClickHideIcon"));
                User32.AppendMenu(pOptions, MF.BYCOMMAND, IS_SHOW_LINK_ICON_MENU_ITEM, LanguageHelper.GetResourceValue("DisplaySmallArrow"));
                User32.AppendMenu(pOptions, MF.BYCOMMAND, IS_SHOW_EXTCLASS_MENU_ITEM, LanguageHelper.GetResourceValue("ShowExtension"));
                User32.AppendMenu(pOptions, MF.SEPARATOR, 0, null);
                User32.AppendMenu(pOptions, MF.BYCOMMAND, ARRANGE_MENU_ITEM, LanguageHelper.GetResourceValue("OneClick"));
                User32.AppendMenu(pOptions, MF.BYCOMMAND, DISABLE_ARRANGE_MENU_ITEM, LanguageHelper.GetResourceValue("StopDesktop"));
                User32.AppendMenu(pOptions, MF.SEPARATOR, 0, null);
                // Wallpaper commands follow the current state. With a visible live desktop view, a
                // dynamic wallpaper offers play when no view is playing and pause otherwise, and
                // deactivate is always added. With no visible view, enable is offered.
                if (App.Config.Wallpaper != null)
                {
                    if (liveDesktopViews != null && liveDesktopViews.Any(x => x.IsVisible))
                    {
                        if (App.Config.Wallpaper.Type == WallpaperType.Dynamic)
                        {
                            if (!liveDesktopViews.Any(x => x.Isplaying))
                                User32.AppendMenu(pOptions, MF.BYCOMMAND, ENABLE_DYNAMIC_WALLPAPER_MENU_ITEM, LanguageHelper.GetResourceValue("PlayDynamicWallpaper"));
                            else
                                User32.AppendMenu(pOptions, MF.BYCOMMAND, DISABLE_DYNAMIC_WALLPAPER_MENU_ITEM, LanguageHelper.GetResourceValue("StopDynamicWallpaper"));
                        }
                        User32.AppendMenu(pOptions, MF.BYCOMMAND, DISABLE_WALLPAPER_MENU_ITEM, LanguageHelper.GetResourceValue("DeactivateWallpaper"));
                    }
                    else if (App.Config.Wallpaper != null)
                        User32.AppendMenu(pOptions, MF.BYCOMMAND, ENABLE_WALLPAPER_MENU_ITEM, LanguageHelper.GetResourceValue("EnableWallpaper"));
                }
                User32.AppendMenu(pOptions, MF.SEPARATOR, 0, null);
                User32.AppendMenu(pOptions, MF.BYCOMMAND, EXIT_SOFTWARE_MENU_ITEM, LanguageHelper.GetResourceValue("ExitDesktop"));

                // 填充父菜单的勾选状态
                if (App.Config.DoubleClickHideIcons) User32.CheckMenuItem(pOptions, IS_DOUBLECLICK_HIDE_ICON_MENU_ITEM, MF.CHECKED);
                // The check marks mirror the current settings that the toggle commands flip.
                if (App.Config.LinkIconVisible) User32.CheckMenuItem(pOptions, IS_SHOW_LINK_ICON_MENU_ITEM, MF.CHECKED);
                if (ExplorerHelper.ShowFileExtension) User32.CheckMenuItem(pOptions, IS_SHOW_EXTCLASS_MENU_ITEM, MF.CHECKED);
                // Only the main box creates the show-extension item. Elsewhere it stays null, and
                // choosing its ID does nothing.
                showExtensionItem = TryCreateMenuItemFromCLSID(CLSID_ShowExtensionCommand, "CreateShowExtensionMenuItem");

            }
            else
            {
                User32.AppendMenu(pOptions, MF.BYCOMMAND, DISSOLVE_CURRENT_PARTITION_MENU_ITEM, LanguageHelper.GetResourceValue("DissolveCurrentPartition"));
                // "Dissolve all" appears only when the group holds more than one view; group must
                // be non-null on this path.
                if (group.ShellViews.Count > 1) User32.AppendMenu(pOptions, MF.BYCOMMAND, DISSOLVE_ALL_PARTITION_MENU_ITEM, LanguageHelper.GetResourceValue("DissolveAllPartition"));
            }

            // 插入 查看 子菜单
            User32.AppendMenu(pView, MF.BYCOMMAND, LARGE_ICON_MENU_ITEM, LanguageHelper.GetResourceValue("BigIcon"));
            // The list item exists only for partitions, but the radio range below still spans
            // LARGE_ICON_MENU_ITEM to LIST_MENU_ITEM.
            User32.AppendMenu(pView, MF.BYCOMMAND, MEDIUM_ICON_MENU_ITEM, LanguageHelper.GetResourceValue("MediumIcon"));
            User32.AppendMenu(pView, MF.BYCOMMAND, SMALL_ICON_MENU_ITEM, LanguageHelper.GetResourceValue("SmallIcon"));
            if (!view.IsMainBox) User32.AppendMenu(pView, MF.BYCOMMAND, LIST_MENU_ITEM, LanguageHelper.GetResourceValue("List"));

            if (!view.IsListView)
            {
                // The icon size picks the checked item: 100 or more is large, 48 to 99 is medium,
                // and below 48 is small, so 64 checks medium. A list view checks list regardless
                // of size. The commands set sizes 100, 48, 32 and 16.
                if (view.IconSize >= 100) radioIndex = LARGE_ICON_MENU_ITEM;
                else if (view.IconSize >= 48) radioIndex = MEDIUM_ICON_MENU_ITEM;
                else radioIndex = SMALL_ICON_MENU_ITEM;
            }
            else radioIndex = LIST_MENU_ITEM;
            User32.CheckMenuRadioItem(pView, LARGE_ICON_MENU_ITEM, LIST_MENU_ITEM, radioIndex, MF.BYCOMMAND);

            if (view.IsMainBox)
            {
                // Checked while icons are visible; choosing the item toggles visibility.
                var flag = MainViewModel.Instance.IconsVisible ? MF.CHECKED : 0;
                User32.AppendMenu(pView, MF.BYPOSITION | MF.SEPARATOR, 0, null);
                User32.AppendMenu(pView, MF.BYCOMMAND | flag, SHOW_DESKTOP_ICON_MENU_ITEM, LanguageHelper.GetResourceValue("ShowDesktopIcon"));
            }

            // 插入 排序方式 子菜单 
            User32.AppendMenu(pSort, MF.BYCOMMAND, SORT_BY_NAME_MENU_ITEM, LanguageHelper.GetResourceValue("Name"));
            User32.AppendMenu(pSort, MF.BYCOMMAND, SORT_BY_SIZE_MENU_ITEM, LanguageHelper.GetResourceValue("Size"));
            User32.AppendMenu(pSort, MF.BYCOMMAND, SORT_BY_TYPE_MENU_ITEM, LanguageHelper.GetResourceValue("ProjectType"));
            User32.AppendMenu(pSort, MF.BYCOMMAND, SORT_BY_TIME_MENU_ITEM, LanguageHelper.GetResourceValue("ModifyDate"));
            // The ID is an offset from SORT_BY_NAME_MENU_ITEM, so SortMode's numeric values must
            // line up with the name, size, type and time items; a value of 2 checks 4003.
            radioIndex = SORT_BY_NAME_MENU_ITEM + (uint)defaultSortMode;
            User32.CheckMenuRadioItem(pSort, SORT_BY_NAME_MENU_ITEM, SORT_BY_TIME_MENU_ITEM, radioIndex, MF.BYCOMMAND);

            User32.AppendMenu(pSort, MF.SEPARATOR, 0, null);
            User32.AppendMenu(pSort, MF.BYCOMMAND, SORT_INCREMENT_MENU_ITEM, LanguageHelper.GetResourceValue("Increment"));
            User32.AppendMenu(pSort, MF.BYCOMMAND, SORT_DECREASING_MENU_ITEM, LanguageHelper.GetResourceValue("Decreasing"));

            User32.AppendMenu(pSort, MF.SEPARATOR, 0, null);
            User32.AppendMenu(pSort, MF.BYCOMMAND, IS_AUTOSORT_MENU_ITEM, LanguageHelper.GetResourceValue("AutomaticSort"));

            // The ascending or descending radio follows ReverseSort, and auto sort gets its own
            // check mark.
            radioIndex = view.ReverseSort ? SORT_DECREASING_MENU_ITEM : SORT_INCREMENT_MENU_ITEM;
            User32.CheckMenuRadioItem(pSort, SORT_INCREMENT_MENU_ITEM, SORT_DECREASING_MENU_ITEM, radioIndex, MF.BYCOMMAND);

            if (view.AutoSort) User32.CheckMenuItem(pSort, IS_AUTOSORT_MENU_ITEM, MF.CHECKED);

            // 显示目录右键菜单
            WriteDebugLog($"ShowForDirectoryBackground TrackPopupMenuEx begin, itemCount={User32.GetMenuItemCount(pExplorerMenu)}, hasShellMenu={contextMenu != null}");
            // The chosen ID comes back here, 0 if the menu is dismissed. The switch handles the
            // application IDs, and anything else goes to the shell.
            radioIndex = User32.TrackPopupMenuEx(pExplorerMenu, TPM_RETURNCMD, point.X, point.Y, owner.Handle, IntPtr.Zero);
            WriteDebugLog($"ShowForDirectoryBackground TrackPopupMenuEx end, idCmd={radioIndex}");
            if (radioIndex != 0)
            {
                // Reporting runs before the command, while the menu and helper items still hold
                // their texts.
                ReportDirectoryBackgroundMenuClick(view, radioIndex, pExplorerMenu, pNewMenu, pasteItems, undoItem, redoItem);
                switch (radioIndex)
                {
                    case REFRESH_MENU_ITEM:
                        view.LoadItemsAsync();
                        break;

                    case PASTE_MENU_ITEM:
                        // IsPasting is set before the paste item's click starts the paste.
                        view.IsPasting = true;
                        pasteItems[0].PerformClick();
                        break;

                    case PASTE_SHORTCUT_MENU_ITEM:
                        view.IsPasting = true;
                        pasteItems[1].PerformClick();
                        break;

                    case UNDO_MENU_ITEM:
                        undoItem.PerformClick();
                        break;

                    case REDO_MENU_ITEM:
                        redoItem.PerformClick();
                        break;

                    case CREATE_NEW_PARTITION_MENU_ITEM:
                        GroupViewModel.CreateNewDesktopShellView(group);
                        break;

                    case CREATE_NEW_FOLDER_MENU_ITEM:
                        GroupViewModel.CreateNewMapShellView(group, null);
                        break;

                    case DISSOLVE_CURRENT_PARTITION_MENU_ITEM:
                        group.DeleteCurrentShellView();
                        break;

                    case DISSOLVE_ALL_PARTITION_MENU_ITEM:
                        group.DeleteAllShellViews();
                        break;

                    case IS_DOUBLECLICK_HIDE_ICON_MENU_ITEM:
                        App.Config.DoubleClickHideIcons = !App.Config.DoubleClickHideIcons;
                        break;

                    case IS_SHOW_LINK_ICON_MENU_ITEM:
                        App.Config.LinkIconVisible = !App.Config.LinkIconVisible;
                        break;

                    case IS_SHOW_EXTCLASS_MENU_ITEM:
                        // Clicks the shell's show-extension command, which exists only for the
                        // main box.
                        showExtensionItem?.PerformClick();
                        break;

                    case ARRANGE_MENU_ITEM:
                        DesktopShellViewModel.OneKeyArrange(false);
                        break;

                    case DISABLE_ARRANGE_MENU_ITEM:
                        Program.CurrentApp.HideMainView();
                        App.Config.AutoUseArrangeOnStart = false;
                        MainViewModel.Instance.Arrange.ClearSkinSelection();
                        break;

                    case ENABLE_DYNAMIC_WALLPAPER_MENU_ITEM:
                        liveDesktopViews.ForEach(x => x.Play());
                        break;

                    case DISABLE_DYNAMIC_WALLPAPER_MENU_ITEM:
                        liveDesktopViews.ForEach(x => x.Pause(true));
                        break;

                    case DISABLE_WALLPAPER_MENU_ITEM:
                        Program.CurrentApp.HideLiveDesktopView();
                        App.Config.AutoSetWallpaperOnStart = false;
                        ConfigBackup.Instance.WhethErenableWallpaper = App.Config.AutoSetWallpaperOnStart;
                        break;

                    case ENABLE_WALLPAPER_MENU_ITEM:
                        Program.CurrentApp.ShowLiveDesktopView(true);
                        break;

                    case EXIT_SOFTWARE_MENU_ITEM:
                        Program.CurrentApp.ExitApplication();
                        break;

                    case LARGE_ICON_MENU_ITEM:
                        view.IconSize = 100;
                        break;

                    case MEDIUM_ICON_MENU_ITEM:
                        view.IconSize = 48;
                        break;

                    case SMALL_ICON_MENU_ITEM:
                        view.IconSize = 32;
                        break;

                    case LIST_MENU_ITEM:
                        view.IconSize = 16;
                        break;

                    case SHOW_DESKTOP_ICON_MENU_ITEM:
                        if (MainViewModel.Instance.IconsVisible) MainViewModel.Instance.HideIcons();
                        else MainViewModel.Instance.ShowIcons();
                        break;

                    case SORT_BY_NAME_MENU_ITEM:
                        view.SortMode = SortMode.DisplayName;
                        break;

                    case SORT_BY_SIZE_MENU_ITEM:
                        view.SortMode = SortMode.FileSize;
                        break;

                    case SORT_BY_TYPE_MENU_ITEM:
                        view.SortMode = SortMode.FileType;
                        break;

                    case SORT_BY_TIME_MENU_ITEM:
                        view.SortMode = SortMode.ModifiedTime;
                        break;

                    case SORT_INCREMENT_MENU_ITEM:
                        view.ReverseSort = false;
                        break;

                    case SORT_DECREASING_MENU_ITEM:
                        view.ReverseSort = true;
                        break;

                    case IS_AUTOSORT_MENU_ITEM:
                        view.AutoSort = !view.AutoSort;
                        break;

                    default:
                        // Any other ID belongs to the shell menu. If it is one of the New
                        // submenu's items, IsCreating is set first. The command then runs with the
                        // view's directory as working folder, or nothing runs if the shell menu
                        // could not be built.
                        var newMenuItemCount = (uint)(pNewMenu != IntPtr.Zero ? User32.GetMenuItemCount(pNewMenu) : 0);
                        for (uint index = 0; index < newMenuItemCount; index++)
                        {
                            if (User32.GetMenuItemID(pNewMenu, index) == radioIndex) view.IsCreating = true;
                        }
                        if (contextMenu != null) InvokeCommand(contextMenu, radioIndex, view.DirectoryPath, point);
                        break;
                }

                // Choosing the sort field that is already active flips the direction. With
                // FileSize active, choosing Size leaves SortMode unchanged and toggles
                // ReverseSort, while choosing Name only switches the field.
                if (radioIndex is >= SORT_BY_NAME_MENU_ITEM and <= SORT_BY_TIME_MENU_ITEM && defaultSortMode == view.SortMode)
                    view.ReverseSort = !view.ReverseSort;

                // IDs 2001 to 2009 are also reported under a Chinese parent name, with the item
                // text read from the menu by ID.
                if (radioIndex is >= CREATE_NEW_PARTITION_MENU_ITEM and <= DISABLE_ARRANGE_MENU_ITEM)
                {
                    User32.GetMenuString(pExplorerMenu, radioIndex, text, text.Capacity, MF.BYCOMMAND);
                    var parentMenuName = view.IsMainBox ? "桌面右键菜单" : "分区右键菜单";
                    GeneralHelper.ReportButtonClickEvent(parentMenuName, text.ToString());
                }
            }
        }
        catch (Exception exception)
        {
            WriteDebugLog($"ShowForDirectoryBackground exception, type={exception.GetType().FullName}, message={exception.Message}");
        }
        finally
        {
            // 销毁未使用过的菜单对象
            if (!addedViewMenu && pView != IntPtr.Zero) User32.DestroyMenu(pView);
            // Submenus that were never inserted are destroyed here; inserted ones go with
            // pExplorerMenu. The top menu is destroyed before the resized bitmaps are deleted, and
            // the owner is detached before the shell menu is released so its finalizer does not
            // release it again.
            if (!addedSortMenu && pSort != IntPtr.Zero) User32.DestroyMenu(pSort);
            if (!addedOptionsMenu && pOptions != IntPtr.Zero) User32.DestroyMenu(pOptions);
            // 释放对象
            if (pBmp != IntPtr.Zero) Gdi32.DeleteObject(pBmp);
            if (pExplorerMenu != IntPtr.Zero) User32.DestroyMenu(pExplorerMenu);
            DeleteResizedMenuBitmaps();
            if (owner != null)
            {
                owner.Attach(null!);
                owner.DestroyHandle();
            }
            // The COM objects, the ID list and the class keys are freed after the shell menu. The
            // helper items are disposed last; their click handlers hold COM command objects.
            if (contextMenu != null) Marshal.ReleaseComObject(contextMenu);
            if (desktopFolder != null) Marshal.ReleaseComObject(desktopFolder);
            if (shellFolder != null) Marshal.ReleaseComObject(shellFolder);
            if (pIDL != IntPtr.Zero) Marshal.FreeCoTaskMem(pIDL);
            folderClasses.ForEach(x => x.Dispose());
            pasteItems?.ForEach(x => x.Dispose());
            undoItem?.Dispose();
            redoItem?.Dispose();
            showExtensionItem?.Dispose();
        }
    }

    /// <summary>
    /// Application command IDs, grouped by thousands: 1001–1005 common items, 2001–2014 options,
    /// 3001–3005 view and 4001–4007 sort. Range checks depend on each group being contiguous, so a
    /// new ID has to sit inside or next to its group, and the range checks must be updated to
    /// match.
    /// </summary>
    private const uint REFRESH_MENU_ITEM = 1001;
    private const uint PASTE_MENU_ITEM = 1002;
    private const uint PASTE_SHORTCUT_MENU_ITEM = 1003;
    private const uint UNDO_MENU_ITEM = 1004;
    private const uint REDO_MENU_ITEM = 1005;

    private const uint CREATE_NEW_PARTITION_MENU_ITEM = 2001;
    private const uint CREATE_NEW_FOLDER_MENU_ITEM = 2002;
    private const uint DISSOLVE_CURRENT_PARTITION_MENU_ITEM = 2003;
    private const uint DISSOLVE_ALL_PARTITION_MENU_ITEM = 2004;
    private const uint IS_DOUBLECLICK_HIDE_ICON_MENU_ITEM = 2005;
    private const uint IS_SHOW_LINK_ICON_MENU_ITEM = 2006;
    private const uint IS_SHOW_EXTCLASS_MENU_ITEM = 2007;
    private const uint ARRANGE_MENU_ITEM = 2008;
    private const uint DISABLE_ARRANGE_MENU_ITEM = 2009;
    private const uint ENABLE_DYNAMIC_WALLPAPER_MENU_ITEM = 2010;
    private const uint DISABLE_DYNAMIC_WALLPAPER_MENU_ITEM = 2011;
    private const uint DISABLE_WALLPAPER_MENU_ITEM = 2012;
    private const uint ENABLE_WALLPAPER_MENU_ITEM = 2013;
    private const uint EXIT_SOFTWARE_MENU_ITEM = 2014;

    /// <summary>
    /// CheckMenuRadioItem spans LARGE_ICON_MENU_ITEM to LIST_MENU_ITEM, so these four stay
    /// consecutive.
    /// </summary>
    private const uint LARGE_ICON_MENU_ITEM = 3001;
    private const uint MEDIUM_ICON_MENU_ITEM = 3002;
    private const uint SMALL_ICON_MENU_ITEM = 3003;
    private const uint LIST_MENU_ITEM = 3004;
    private const uint SHOW_DESKTOP_ICON_MENU_ITEM = 3005;

    /// <summary>
    /// The four field IDs are picked as SORT_BY_NAME_MENU_ITEM plus the SortMode value, and the two
    /// direction IDs form their own radio range.
    /// </summary>
    private const uint SORT_BY_NAME_MENU_ITEM = 4001;
    private const uint SORT_BY_SIZE_MENU_ITEM = 4002;
    private const uint SORT_BY_TYPE_MENU_ITEM = 4003;
    private const uint SORT_BY_TIME_MENU_ITEM = 4004;
    private const uint SORT_INCREMENT_MENU_ITEM = 4005;
    private const uint SORT_DECREASING_MENU_ITEM = 4006;
    private const uint IS_AUTOSORT_MENU_ITEM = 4007;

    /// <summary>
    /// Sends one tracking event for a command from the options, view or sort submenus. Refresh,
    /// paste, undo, redo and shell commands return without reporting. The pool and parent names
    /// depend on whether the view is the main box, and the key, name and category come from the
    /// helpers below.
    /// </summary>
    private static void ReportDirectoryBackgroundMenuClick(ShellViewModel view, uint idCmd,
        nint hMenu, nint hNewMenu, List<ToolStripItem>? pasteItems,
        ToolStripItem? undoItem, ToolStripItem? redoItem)
    {
        if (!IsSoftwareDirectoryBackgroundMenuCommand(idCmd)) return;
        var menuPoolName = view.IsMainBox ? "desktop" : "partition";
        var parentMenuName = view.IsMainBox ? "desktop_context_menu" : "partition_context_menu";
        var menuKey = GetDirectoryBackgroundMenuKey(idCmd, hNewMenu);
        var menuName = GetDirectoryBackgroundMenuName(idCmd, hMenu, hNewMenu, pasteItems, undoItem, redoItem);
        var menuCategory = GetDirectoryBackgroundMenuCategory(idCmd, hNewMenu);
        SDTrackHelper.ReportDesktopContextMenuClick(menuPoolName, menuKey, menuName, menuCategory, parentMenuName);
    }

    private static bool IsSoftwareDirectoryBackgroundMenuCommand(uint idCmd)
    {
        // True for 2001–2014, 3001–3005 and 4001–4007; 1003 and 2015, for example, give false.
        return (idCmd >= CREATE_NEW_PARTITION_MENU_ITEM && idCmd <= EXIT_SOFTWARE_MENU_ITEM)
            || (idCmd >= LARGE_ICON_MENU_ITEM && idCmd <= SHOW_DESKTOP_ICON_MENU_ITEM)
            || (idCmd >= SORT_BY_NAME_MENU_ITEM && idCmd <= IS_AUTOSORT_MENU_ITEM);
    }

    private static string GetDirectoryBackgroundMenuKey(uint idCmd, nint hNewMenu)
    {
        // Stable key for an ID. Unknown IDs are shell commands, keyed as a New-submenu command or
        // as a generic shell command.
        return idCmd switch
        {
            REFRESH_MENU_ITEM => "refresh",
            PASTE_MENU_ITEM => "paste",
            PASTE_SHORTCUT_MENU_ITEM => "paste_shortcut",
            UNDO_MENU_ITEM => "undo",
            REDO_MENU_ITEM => "redo",
            CREATE_NEW_PARTITION_MENU_ITEM => "create_desktop_partition",
            CREATE_NEW_FOLDER_MENU_ITEM => "create_shortcut_folder",
            DISSOLVE_CURRENT_PARTITION_MENU_ITEM => "dissolve_current_partition",
            DISSOLVE_ALL_PARTITION_MENU_ITEM => "dissolve_all_partitions",
            IS_DOUBLECLICK_HIDE_ICON_MENU_ITEM => "toggle_double_click_hide_icons",
            IS_SHOW_LINK_ICON_MENU_ITEM => "toggle_link_icon_visible",
            IS_SHOW_EXTCLASS_MENU_ITEM => "toggle_show_extension",
            ARRANGE_MENU_ITEM => "one_click_arrange",
            DISABLE_ARRANGE_MENU_ITEM => "disable_desktop_arrange",
            ENABLE_DYNAMIC_WALLPAPER_MENU_ITEM => "play_dynamic_wallpaper",
            DISABLE_DYNAMIC_WALLPAPER_MENU_ITEM => "pause_dynamic_wallpaper",
            DISABLE_WALLPAPER_MENU_ITEM => "disable_wallpaper",
            ENABLE_WALLPAPER_MENU_ITEM => "enable_wallpaper",
            EXIT_SOFTWARE_MENU_ITEM => "exit_app",
            LARGE_ICON_MENU_ITEM => "view_large_icons",
            MEDIUM_ICON_MENU_ITEM => "view_medium_icons",
            SMALL_ICON_MENU_ITEM => "view_small_icons",
            LIST_MENU_ITEM => "view_list",
            SHOW_DESKTOP_ICON_MENU_ITEM => "toggle_show_desktop_icons",
            SORT_BY_NAME_MENU_ITEM => "sort_by_name",
            SORT_BY_SIZE_MENU_ITEM => "sort_by_size",
            SORT_BY_TYPE_MENU_ITEM => "sort_by_type",
            SORT_BY_TIME_MENU_ITEM => "sort_by_modified_time",
            SORT_INCREMENT_MENU_ITEM => "sort_ascending",
            SORT_DECREASING_MENU_ITEM => "sort_descending",
            IS_AUTOSORT_MENU_ITEM => "toggle_auto_sort",
            _ => IsNewSubMenuCommand(idCmd, hNewMenu) ? "shell_new_command" : "directory_shell_command",
        };
    }

    private static string GetDirectoryBackgroundMenuName(uint idCmd, nint hMenu, nint hNewMenu,
        List<ToolStripItem>? pasteItems, ToolStripItem? undoItem, ToolStripItem? redoItem)
    {
        // Display name for an ID. Application IDs use the localized resource with a Chinese
        // fallback, and paste, undo and redo use the helper items' texts when present. Shell IDs
        // try the top menu's text, then the New submenu's, and finally fall back to the key.
        return idCmd switch
        {
            REFRESH_MENU_ITEM => GetLanguageText("Refresh", "刷新"),
            PASTE_MENU_ITEM => pasteItems is { Count: > 0 } ? pasteItems[0].Text : "粘贴(&P)",
            PASTE_SHORTCUT_MENU_ITEM => pasteItems is { Count: > 1 } ? pasteItems[1].Text : "粘贴快捷方式(&S)",
            UNDO_MENU_ITEM => undoItem?.Text ?? "撤销(&U)\tCtrl+Z",
            REDO_MENU_ITEM => redoItem?.Text ?? "恢复(&R)\tCtrl+Y",
            CREATE_NEW_PARTITION_MENU_ITEM => GetLanguageText("CreateDesktopPartition", "新建桌面分区"),
            CREATE_NEW_FOLDER_MENU_ITEM => GetLanguageText("CreateShortcutFolder", "新建快捷文件夹"),
            DISSOLVE_CURRENT_PARTITION_MENU_ITEM => GetLanguageText("DissolveCurrentPartition", "解散当前分区"),
            DISSOLVE_ALL_PARTITION_MENU_ITEM => GetLanguageText("DissolveAllPartition", "解散所有分区"),
            IS_DOUBLECLICK_HIDE_ICON_MENU_ITEM => GetLanguageText("DoubleClickHideIcon", "双击隐藏图标"),
            IS_SHOW_LINK_ICON_MENU_ITEM => GetLanguageText("DisplaySmallArrow", "显示小箭头"),
            IS_SHOW_EXTCLASS_MENU_ITEM => GetLanguageText("ShowExtension", "显示扩展名"),
            ARRANGE_MENU_ITEM => GetLanguageText("OneClick", "一键整理"),
            DISABLE_ARRANGE_MENU_ITEM => GetLanguageText("StopDesktop", "停用桌面整理"),
            ENABLE_DYNAMIC_WALLPAPER_MENU_ITEM => GetLanguageText("PlayDynamicWallpaper", "播放动态壁纸"),
            DISABLE_DYNAMIC_WALLPAPER_MENU_ITEM => GetLanguageText("StopDynamicWallpaper", "暂停动态壁纸"),
            DISABLE_WALLPAPER_MENU_ITEM => GetLanguageText("DeactivateWallpaper", "停用壁纸"),
            ENABLE_WALLPAPER_MENU_ITEM => GetLanguageText("EnableWallpaper", "启用壁纸"),
            EXIT_SOFTWARE_MENU_ITEM => GetLanguageText("ExitDesktop", "退出桌面"),
            LARGE_ICON_MENU_ITEM => GetLanguageText("BigIcon", "大图标"),
            MEDIUM_ICON_MENU_ITEM => GetLanguageText("MediumIcon", "中等图标"),
            SMALL_ICON_MENU_ITEM => GetLanguageText("SmallIcon", "小图标"),
            LIST_MENU_ITEM => GetLanguageText("List", "列表"),
            SHOW_DESKTOP_ICON_MENU_ITEM => GetLanguageText("ShowDesktopIcon", "显示桌面图标"),
            SORT_BY_NAME_MENU_ITEM => GetLanguageText("Name", "名称"),
            SORT_BY_SIZE_MENU_ITEM => GetLanguageText("Size", "大小"),
            SORT_BY_TYPE_MENU_ITEM => GetLanguageText("ProjectType", "项目类型"),
            SORT_BY_TIME_MENU_ITEM => GetLanguageText("ModifyDate", "修改日期"),
            SORT_INCREMENT_MENU_ITEM => GetLanguageText("Increment", "递增"),
            SORT_DECREASING_MENU_ITEM => GetLanguageText("Decreasing", "递减"),
            IS_AUTOSORT_MENU_ITEM => GetLanguageText("AutomaticSort", "自动排序"),
            _ => GetMenuText(hMenu, idCmd) is var menuText && !string.IsNullOrWhiteSpace(menuText)
                ? menuText
                : GetMenuText(hNewMenu, idCmd) is var newMenuText && !string.IsNullOrWhiteSpace(newMenuText)
                    ? newMenuText
                    : GetDirectoryBackgroundMenuKey(idCmd, hNewMenu),
        };
    }

    private static string GetDirectoryBackgroundMenuCategory(uint idCmd, nint hNewMenu)
    {
        // Category by ID range: 3002 is "view" and 4006 is "sort"; a shell ID is "shell_new" only
        // when it is found in the New submenu.
        if (idCmd is >= REFRESH_MENU_ITEM and <= REDO_MENU_ITEM)
            return "common";
        if (idCmd is >= CREATE_NEW_PARTITION_MENU_ITEM and <= EXIT_SOFTWARE_MENU_ITEM)
            return "super_desktop";
        if (idCmd is >= LARGE_ICON_MENU_ITEM and <= SHOW_DESKTOP_ICON_MENU_ITEM)
            return "view";
        if (idCmd is >= SORT_BY_NAME_MENU_ITEM and <= IS_AUTOSORT_MENU_ITEM)
            return "sort";
        return IsNewSubMenuCommand(idCmd, hNewMenu) ? "shell_new" : "shell_native";
    }

    /// <summary>
    /// Linear search of the New submenu's top level; returns false when no New submenu was found.
    /// </summary>
    private static bool IsNewSubMenuCommand(uint idCmd, nint hNewMenu)
    {
        if (hNewMenu == IntPtr.Zero) return false;
        var itemCount = User32.GetMenuItemCount(hNewMenu);
        for (uint index = 0; index < itemCount; index++)
        {
            if (User32.GetMenuItemID(hNewMenu, index) == idCmd) return true;
        }
        return false;
    }

    /// <summary>
    /// Text of the item with that ID, or an empty string when the handle is zero or the item has no
    /// text. The 256-character buffer cuts longer texts.
    /// </summary>
    private static string GetMenuText(nint hMenu, uint idCmd)
    {
        if (hMenu == IntPtr.Zero) return string.Empty;
        var text = new StringBuilder(256);
        return User32.GetMenuString(hMenu, idCmd, text, text.Capacity, MF.BYCOMMAND) > 0
            ? text.ToString() : string.Empty;
    }

    /// <summary>
    /// Falls back to the given text when the resource is missing or blank.
    /// </summary>
    private static string GetLanguageText(string resourceKey, string fallback)
    {
        var text = LanguageHelper.GetResourceValue(resourceKey);
        return string.IsNullOrWhiteSpace(text) ? fallback : text;
    }

    /// <summary>
    /// Bitmaps made by ResizeMenuIcons. A menu shows them without owning them, so they must live
    /// until the menu is destroyed. DeleteResizedMenuBitmaps frees and clears them in the finally
    /// blocks of ShowForFileObjects and ShowForDirectoryBackground. The list is static and shared
    /// across menus.
    /// </summary>
    private static readonly List<IntPtr> ResizedMenuBitmaps = new();

    /// <summary>
    /// Deletes every collected GDI bitmap and empties the list; call it only after the menus that
    /// use them are destroyed.
    /// </summary>
    private static void DeleteResizedMenuBitmaps()
    {
        ResizedMenuBitmaps.ForEach(x => Gdi32.DeleteObject(x));
        ResizedMenuBitmaps.Clear();
    }

    /// <summary>
    /// Scales top-level item bitmaps to the system small-icon width, and submenus are not visited.
    /// A bitmap that already has that width is skipped. With 16-pixel small icons, a 16-wide bitmap
    /// stays, and a 32-wide one is replaced by a 16×16 copy. The copy is made with a SkyBlue fill,
    /// set on the item and kept in ResizedMenuBitmaps for later deletion. A failure on one item is
    /// swallowed and the loop continues.
    /// </summary>
    private static void ResizeMenuIcons(nint hMenu)
    {
        var size = SystemInformation.SmallIconSize.Width;
        // The abort callback never cancels; GetThumbnailImage requires one.
        var callback = new Image.GetThumbnailImageAbort(() => false);
        var itemCount = User32.GetMenuItemCount(hMenu);
        for (uint index = 0; index < itemCount; index++)
        {
            var item = new MENUITEMINFO
            {
                cbSize = Marshal.SizeOf<MENUITEMINFO>(),
                fMask = MIIM.BITMAP,
            };
            try
            {
                if (User32.GetMenuItemInfo(hMenu, index, true, ref item) &&
                    item.hbmpItem != IntPtr.Zero)
                {
                    using var icon = Image.FromHbitmap(item.hbmpItem);
                    if (icon.Width == size) continue;
                    using var resizedIcon = (Bitmap)icon.GetThumbnailImage(size, size, callback, IntPtr.Zero);
                    item.hbmpItem = resizedIcon.GetHbitmap(Color.SkyBlue);
                    ResizedMenuBitmaps.Add(item.hbmpItem);
                    User32.SetMenuItemInfo(hMenu, index, true, ref item);
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Shows a popup built from ToolStrip items and clicks the chosen one. Item IDs are position
    /// plus one, so 0 still means nothing was chosen: the third item gets ID 3 and is found again
    /// with ElementAt(2). The sequence is enumerated several times and must yield the same items
    /// each time. The chosen item's text is reported under pageName. No shell menu is attached
    /// here, so the owner only owns the popup.
    /// </summary>
    public static void ShowNativeContextMenu(string pageName, IEnumerable<ToolStripItem> items)
    {
        var menu = IntPtr.Zero;
        ShellContextMenuStrip? owner = null;
        try
        {
            menu = User32.CreatePopupMenu();
            for (var index = 0; index < items.Count(); index++)
            {
                User32.AppendMenu(menu, MF.BYCOMMAND, (uint)(index + 1), items.ElementAt(index).Text);
            }
            User32.GetCursorPos(out var point);
            owner = new ShellContextMenuStrip(null!);
            var command = User32.TrackPopupMenuEx(menu, TPM_RETURNCMD, point.X, point.Y, owner.Handle, IntPtr.Zero);
            if (command != 0)
            {
                var item = items.ElementAt((int)command - 1);
                item.PerformClick();
                GeneralHelper.ReportButtonClickEvent(pageName, item.Text);
            }
        }
        finally
        {
            if (menu != IntPtr.Zero) User32.DestroyMenu(menu);
            owner?.DestroyHandle();
        }
    }

    public static void ShowForHiddenDesktop()
    {
        // Shows the background menu of the main desktop view.
        ShowForDirectoryBackground(DesktopShellViewModel.MainBox);
    }

    /// <summary>
    /// 注册系统集成右键菜单
    /// </summary>
    public static void RegisterSystemContextMenu()
    {
        // Writes per-user shell verbs under HKCU\Software\Classes. The desktop background verb
        // runs the executable with -ContextMenuStart. The folder verb runs it with -MapToNewGroup
        // and the folder path that the shell puts in place of "%V". The folder verb's AppliesTo
        // condition hides it for one fixed parsing name and for the common desktop folder.
        // RegistryHelper creates three more desktop background entries. Keys are created or
        // reused, so calling this again overwrites the values.
        var programName = App.Config.ProductName;
        // Quoted so an executable path with spaces stays a single argument in the command lines
        // and the icon value.
        var programLocation = $"\"{Application.ExecutablePath}\"";
        var isDirectoryBackgroundAppliesTo = "System.ParsingName:<>" +
            "\"::{B4BFCC3A-DB2C-424C-B029-7FE99A87C641}\" AND " +
            $"System.ParsingPath:<>\"{DesktopShellViewModel.CommonDesktopPath}\"";

        using var classKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true)!;
        using (var backgroundStartKey = classKey.CreateSubKey($"DesktopBackground\\shell\\1_{programName}", true))
        {
            backgroundStartKey.SetValue("MUIVerb", $"开启{programName}");
            backgroundStartKey.SetValue("Icon", programLocation);
            using var commandKey = backgroundStartKey.CreateSubKey(@"Command", true);
            commandKey.SetValue(null, $"{programLocation} -ContextMenuStart");
        }
        using (var directoryStartKey = classKey.CreateSubKey($"Directory\\shell\\1_{programName}", true))
        {
            directoryStartKey.SetValue("MUIVerb", "映射此目录到超级桌面");
            directoryStartKey.SetValue("Icon", programLocation);
            directoryStartKey.SetValue("AppliesTo", isDirectoryBackgroundAppliesTo);
            using var commandKey = directoryStartKey.CreateSubKey(@"Command", true);
            commandKey.SetValue(null, $"{programLocation} -MapToNewGroup \"%V\"");
        }

        RegistryHelper.CreateUserContextMenu("2_DesktopCleanup",
            "一键整理",
            Application.ExecutablePath,
            ContextMenuType.DesktopBackground,
            "DesktopCleanup");
        RegistryHelper.CreateUserContextMenu("3_SwitchWallpaper",
            "更换壁纸",
            Application.ExecutablePath,
            ContextMenuType.DesktopBackground,
            "SwitchWallpaper");
        RegistryHelper.CreateUserContextMenu("DesktopCleanup",
            "桌面整理",
            Application.ExecutablePath,
            ContextMenuType.DesktopBackground,
            "DesktopCleanup");
    }

    /// <summary>
    /// 移除系统集成右键菜单
    /// </summary>
    public static void UnregisterSystemContextMenu()
    {
        // Deletes the "1_", "2_" and "3_" prefixed verbs from both the DesktopBackground and
        // Directory shell keys. Missing subkeys are ignored, and any exception is swallowed.
        var programName = App.Config.ProductName;
        try
        {
            using var classKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true)!;
            foreach (var shellPath in new[] { "DesktopBackground", "Directory" })
            {
                using var shellKey = classKey.OpenSubKey($"{shellPath}\\shell", true);
                shellKey?.DeleteSubKeyTree("2_DesktopCleanup", false);
                shellKey?.DeleteSubKeyTree("3_SwitchWallpaper", false);
                shellKey?.DeleteSubKeyTree($"1_{programName}", false);
            }
        }
        catch { }
    }

    /// <summary>
    /// 移除旧版系统集成右键菜单
    /// </summary>
    public static void UninstallRemainingOldVersion()
    {
        // Deletes the unprefixed "DesktopCleanup" and "SwitchWallpaper" verbs per user, then a
        // "cleanup" verb under the merged HKCR view and under HKLM. The two blocks fail
        // independently; the second needs write access to machine keys, and its failures are only
        // logged.
        var programName = App.Config.ProductName;
        try
        {
            using var classKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true)!;
            foreach (var shellPath in new[] { "DesktopBackground", "Directory" })
            {
                using var shellKey = classKey.OpenSubKey($"{shellPath}\\shell", true);
                shellKey?.DeleteSubKeyTree("DesktopCleanup", false);
                shellKey?.DeleteSubKeyTree("SwitchWallpaper", false);
            }
        }
        catch { }
        try
        {
            using var directoryKey = Registry.ClassesRoot.OpenSubKey($"Directory\\Background", true)!;
            using (var shellKey = directoryKey.OpenSubKey("shell", true))
            {
                shellKey?.DeleteSubKeyTree("cleanup", false);
            }
            using var machineClassKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes", true)!;
            using (var shellKey = machineClassKey.OpenSubKey(@"Directory\background\shell", true))
            {
                shellKey?.DeleteSubKeyTree("cleanup", false);
            }
        }
        catch (Exception ex)
        {
            Logger.Debug(ex.Message, "Debug");
        }
    }

    #endregion
}

using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Shell automation object, version 4 (shldisp.h), dual interface. COM vtables do not follow
    /// C# interface inheritance, so the inherited IShellDispatch and IShellDispatch2 methods are
    /// declared here in vtable order up to ToggleDesktop; those the app does not call (all but
    /// ShutdownWindows, ShellExecute and ToggleDesktop) only hold their slots. Later members are
    /// not used.
    /// </summary>
    [ComImport]
    [Guid("EFD84B2D-4BCF-4298-BE25-EB542A59FBDA")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IShellDispatch4
    {
        // IShellDispatch
        object Application { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        object Parent { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [return: MarshalAs(UnmanagedType.Interface)]
        object NameSpace(object vDir);
        [return: MarshalAs(UnmanagedType.Interface)]
        object BrowseForFolder(int Hwnd, string Title, int Options, object RootFolder);
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Windows();
        void Open(object vDir);
        void Explore(object vDir);
        void MinimizeAll();
        void UndoMinimizeALL();
        void FileRun();
        void CascadeWindows();
        void TileVertically();
        void TileHorizontally();
        void ShutdownWindows();
        void Suspend();
        void EjectPC();
        void SetTime();
        void TrayProperties();
        void Help();
        void FindFiles();
        void FindComputer();
        void RefreshMenu();
        void ControlPanelItem(string bstrDir);

        // IShellDispatch2
        int IsRestricted(string Group, string Restriction);

        /// <summary>
        /// Runs File like ShellExecute: vArgs the arguments, vDir the working directory, vOperation
        /// the verb (empty for the default), vShow an SW_* value.
        /// </summary>
        void ShellExecute(string File, object vArgs, object vDir, object vOperation, object vShow);
        void FindPrinter(string name, string location, string model);
        object GetSystemInformation(string name);
        object ServiceStart(string ServiceName, object Persistent);
        object ServiceStop(string ServiceName, object Persistent);
        object IsServiceRunning(string ServiceName);
        object CanStartStopService(string ServiceName);
        object ShowBrowserBar(string bstrClsid, object bShow);

        // IShellDispatch3
        void AddToRecent(object varFile, string bstrCategory);

        // IShellDispatch4
        void WindowsSecurity();

        /// <summary>
        /// Shows the desktop, or restores the windows if the desktop is already shown (Win+D).
        /// </summary>
        void ToggleDesktop();
    }
}

// Stands in for the maker's common helpers (Netpower.Common, Netpower.Common.NetpowerDev): the
// app package check and the per-user shell context-menu entries in the registry.
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Netpower.Common
{
    public static class PackageHelper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFullName(ref int length, StringBuilder name);

        /// <summary>True when the process runs with a package identity (store / UWP package).</summary>
        public static bool IsRunningAsUwp()
        {
            const int AppModelErrorNoPackage = 15700;
            var length = 0;
            try { return GetCurrentPackageFullName(ref length, null) != AppModelErrorNoPackage; }
            catch (EntryPointNotFoundException) { return false; }
            catch (DllNotFoundException) { return false; }
        }
    }
}

namespace Netpower.Common.NetpowerDev
{
    /// <summary>Where a shell context-menu entry shows: the key under HKCU\Software\Classes.</summary>
    public enum ContextMenuType { DesktopBackground }

    public static class RegistryHelper
    {
        /// <summary>Writes a per-user shell entry that starts the program with the argument.</summary>
        public static void CreateUserContextMenu(string name, string title, string programPath, ContextMenuType type, string argument)
        {
            var program = $"\"{programPath}\"";
            using var key = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{type}\shell\{name}", true);
            key.SetValue("MUIVerb", title);
            key.SetValue("Icon", program);
            using var command = key.CreateSubKey("Command", true);
            command.SetValue(null, $"{program} {argument}");
        }
    }
}

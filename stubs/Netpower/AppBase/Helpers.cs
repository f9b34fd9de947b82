// Stands in for the maker's app-base helpers (Netpower.AppBase): debug output, visual-tree search
// and the login entrance names of the tracking events.
using System;
using System.Windows;
using System.Windows.Media;
using Netpower.Common.NetpowerDev;

namespace Netpower.AppBase
{
    public static class DebugEx
    {
        /// <summary>Logs the exception with its call stack.</summary>
        public static void PrintCallStack(Exception exception) => Logger.Debug(exception?.ToString(), Logger.EventLogTag.Debug);
    }

    public static class VisualTreeHelperEx
    {
        /// <summary>The nearest visual ancestor of type T, or null.</summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            for (var parent = child == null ? null : VisualTreeHelper.GetParent(child); parent != null; parent = VisualTreeHelper.GetParent(parent))
                if (parent is T found) return found;
            return null;
        }
    }
}

namespace Netpower.AppBase.Constant
{
    /// <summary>Login entrance names sent with the login tracking event.</summary>
    public static class SDLoginEntranceSource { public const string Default = "Default"; }
}

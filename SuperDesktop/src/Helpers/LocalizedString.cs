/*
 * Loads UI text from shell32.dll and ntshrui.dll string resources so labels follow the system
 * language, falling back to built-in Chinese text when a resource cannot be read. Each value is
 * read once in the static constructor. The "WithName" values have their numbered format
 * placeholders replaced by lazy regex groups, so they can be matched against concrete menu or undo
 * texts to pull the item names back out.
 */
using SuperDesktop.Interop;
using System;
using System.Text;

namespace SuperDesktop.Helpers
{
    public static class LocalizedString
    {
        public static string ControlPanel { get; }

        public static string ShellNew { get; }

        public static string NewFolder { get; }

        public static string Undo { get; }

        public static string Redo { get; }
        public static string Move { get; }

        public static string Copy { get; }

        public static string Link { get; }

        public static string Delete { get; }

        public static string Rename { get; }

        public static string CreateNew { get; }

        public static string UndoWithHotKey { get; }

        public static string RedoWithHotKey { get; }

        public static string MoveWithName { get; }

        public static string CopyWithName { get; }

        public static string DeleteWithName { get; }

        public static string RenameWithName { get; }

        public static string CreateNewWithName { get; }

        public static string GrantAccess { get; }

        static LocalizedString()
        {
            var data = new ResourceContext()
            {
                hLib = Kernel32.LoadLibrary("shell32.dll"),
                sb = new StringBuilder(256)
            };

            // Each call reads a resource ID from the currently loaded library into the shared
            // buffer.
            ControlPanel = getString(4161, "控制面板", ref data); //%windir%\system32\shell32.dll,-4161 控制面板
            ShellNew = getString(30315, "新建(&W)", ref data); //%windir%\system32\shell32.dll,-30315 新建(&W)
            NewFolder = getString(30396, "新建文件夹", ref data);

            Undo = getString(4163, "撤消 %s", ref data);
            Redo = getString(4188, "重做 %s", ref data);

            Move = getString(4145, "移动", ref data);
            Copy = getString(4146, "复制", ref data);
            Link = getString(4153, "快捷方式", ref data);
            Delete = getString(4147, "删除", ref data);
            Rename = getString(4148, "重命名", ref data);
            CreateNew = getString(4151, "新建", ref data);

            UndoWithHotKey = getString(4164, "撤消 %s(&U)\tCtrl+Z", ref data);
            RedoWithHotKey = getString(4191, "恢复 %s(&R)\tCtrl+Y", ref data);
            // A template such as "X “%1!ls!”" becomes "X “(.*?)”", with one capture group per
            // placeholder.
            MoveWithName = getString(4193, "移动“%1!ls!”", ref data).Replace("%1!ls!", "(.*?)");
            CopyWithName = getString(4194, "复制“%1!ls!”", ref data).Replace("%1!ls!", "(.*?)");
            DeleteWithName = getString(4195, "删除“%1!ls!”", ref data).Replace("%1!ls!", "(.*?)");
            RenameWithName = getString(4196, "将“%1!ls!”重命名为“%2!ls!”", ref data).Replace("%1!ls!", "(.*?)").Replace("%2!ls!", "(.*?)");
            CreateNewWithName = getString(4199, "创建“%2!ls!”", ref data).Replace("%2!ls!", "(.*?)");

            // shell32.dll is freed before ntshrui.dll is loaded into the same context.
            Kernel32.FreeLibrary(data.hLib);
            // One buffer is reused across both libraries. The second library handle is
            // released once its text is read.
            data.hLib = Kernel32.LoadLibrary("ntshrui.dll");

            GrantAccess = getString(103, "授予访问权限(&G)", ref data);
            Kernel32.FreeLibrary(data.hLib);
        }

        /// <summary>
        /// LoadString returns the number of characters copied, so 0 means the ID was not found and
        /// the fallback is used; text longer than the 256-character buffer is cut short.
        /// </summary>
        private static string getString(uint id, string defString, ref ResourceContext data)
        {
            if (User32.LoadString(data.hLib, id, data.sb, data.sb.Capacity) > 0)
                return data.sb.ToString();
            return defString;
        }

        private struct ResourceContext
        {
            public IntPtr hLib;

            public StringBuilder sb;
        }
    }
}

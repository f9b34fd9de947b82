using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// File-type association lookups for an extension (".txt"), through the shell's association
    /// functions (AssocQueryString, AssocGetPerceivedType).
    /// </summary>
    public static class AssocQuerier
    {
        private const int ASSOCSTR_FRIENDLYDOCNAME = 3;
        private const int ASSOCSTR_PROGID = 20;
        private const int ASSOCF_INIT_IGNOREUNKNOWN = 0x00000400;
        private const int S_OK = 0;

        [DllImport("shlwapi.dll", EntryPoint = "AssocQueryStringW", CharSet = CharSet.Unicode)]
        private static extern int AssocQueryString(int flags, int str, string pszAssoc, string pszExtra,
            StringBuilder pszOut, ref uint pcchOut);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int AssocGetPerceivedType(string pszExt, out int ptype, out int pflag, out IntPtr ppszType);

        /// <summary>
        /// The ProgID registered for the extension; false when the extension has no association.
        /// </summary>
        public static bool TryGetProgID(string extension, out string programId)
        {
            programId = QueryString(ASSOCSTR_PROGID, extension);
            return !string.IsNullOrEmpty(programId);
        }

        /// <summary>
        /// The perceived type name ("image", "text", ...); false when the system gives none.
        /// </summary>
        public static bool TryGetPerceivedType(string extension, out string perceivedType)
        {
            perceivedType = null;
            if (AssocGetPerceivedType(extension, out _, out _, out IntPtr pszType) != S_OK || pszType == IntPtr.Zero)
                return false;
            try
            {
                perceivedType = Marshal.PtrToStringUni(pszType);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pszType);
            }
            return !string.IsNullOrEmpty(perceivedType);
        }

        /// <summary>
        /// The type name Explorer shows ("Text Document"); empty when none is registered.
        /// </summary>
        public static string GetFriendlyDocName(string extension)
        {
            return QueryString(ASSOCSTR_FRIENDLYDOCNAME, extension) ?? string.Empty;
        }

        private static string QueryString(int str, string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return null;
            uint length = 0;
            // The first call asks only for the length, including the terminating null.
            if (AssocQueryString(ASSOCF_INIT_IGNOREUNKNOWN, str, extension, null, null, ref length) != 1 || length == 0)
                return null;
            var sb = new StringBuilder((int)length);
            if (AssocQueryString(ASSOCF_INIT_IGNOREUNKNOWN, str, extension, null, sb, ref length) != S_OK)
                return null;
            return sb.ToString();
        }
    }
}

using System.CodeDom.Compiler;
using Windows.Win32.Foundation;

namespace Windows.Win32.UI.Controls
{
    /// <summary>
    /// <para>Contains information about a combo box.</para>
    /// </summary>
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.49-beta+91f5c15987")]
    public struct COMBOBOXINFO
    {
        /// <summary>
        /// <para>The size of the structure, in bytes. The caller must set this member to <c>sizeof(COMBOBOXINFO)</c>.</para>
        /// </summary>
        public uint cbSize;
        /// <summary>
        /// <para>The coordinates of the client area of the combo box. This member is returned in screen coordinates. Use the function to convert the screen coordinates to client  coordinates.</para>
        /// </summary>
        public RECT rcItem;
        /// <summary>
        /// <para>The coordinates of the drop-down button of the combo box. This member is returned in screen coordinates.</para>
        /// </summary>
        public RECT rcButton;
        /// <summary>
        /// <para>The button state of the combo box. This member can be one or more of the following values.</para>
        /// <para><c>Minimum supported client</c> Windows 2000 Professional [desktop apps only]  <c>Minimum supported server</c>  Windows 2000 Server [desktop apps only]</para>
        /// </summary>
        public COMBOBOXINFO_BUTTON_STATE stateButton;
        /// <summary>
        /// <para>A handle to the combo box.</para>
        /// </summary>
        public HWND hwndCombo;
        /// <summary>
        /// <para>A handle to the edit box component of the combo box.</para>
        /// </summary>
        public HWND hwndItem;
        /// <summary>
        /// <para>A handle to the drop-down list component of the combo box.</para>
        /// </summary>
        public HWND hwndList;
    }
}

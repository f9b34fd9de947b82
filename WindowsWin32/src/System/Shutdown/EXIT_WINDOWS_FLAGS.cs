using System;
using System.CodeDom.Compiler;

namespace Windows.Win32.System.Shutdown
{
    /// <summary>
    /// <para>The <c>ExitWindowsEx</c> function can specify one of the following values (only one of which is allowed).</para>
    /// </summary>
    /// <remarks>
    /// <para><c>Windows Server 2003 and Windows XP/2000:  </c>If the calling process is impersonating another user, the function  fails and sets <c>ERROR_BAD_IMPERSONATION_LEVEL</c>. To avoid this problem, call  the <c>RevertToSelf</c> function prior to using the  <c>ExitWindowsEx</c> function.</para>
    /// </remarks>
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.49-beta+91f5c15987")]
    [Flags]
    public enum EXIT_WINDOWS_FLAGS : uint
    {
        /// <summary>
        /// <para>Shuts down all processes running in the security context of the process that called the <c>ExitWindowsEx</c> function. Then it  logs the user off. This flag can be used only by processes running in an interactive user's security context.</para>
        /// </summary>
        EWX_LOGOFF = 0x00000000,
        /// <summary>
        /// <para>Shuts down the system and turns off the power. The system must support the power-off feature.</para>
        /// <para>Windows NT 4.0 and Windows 95:  Before calling <c>ExitWindowsEx</c> using the <c>EWX_POWEROFF</c> flag, the process must enable the  <c>SE_SHUTDOWN_NAME</c> privilege. For more information, see the following Remarks section.</para>
        /// </summary>
        EWX_SHUTDOWN = 0x00000001,
        /// <summary>
        /// <para>Shuts down the system and then restarts the system.</para>
        /// </summary>
        EWX_REBOOT = 0x00000002,
        /// <summary>
        /// <para>Forces processes to terminate. When this flag is set, <c>ExitWindowsEx</c> does not send the <c>WM_QUERYENDSESSION</c> or <c>WM_ENDSESSION</c> messages. This can cause the applications to lose data. Therefore,  you should only use this flag in an emergency.</para>
        /// <para>Windows 95:  Before calling <c>ExitWindowsEx</c> using the <c>EWX_POWEROFF</c> flag, the process  must enable the <c>SE_SHUTDOWN_NAME</c> privilege. For  more information, see the following Remarks section.</para>
        /// </summary>
        EWX_FORCE = 0x00000004,
        /// <summary>
        /// <para>Shuts down the system and turns off the power. The system must support the power-off feature.</para>
        /// <para><c>Windows Server 2003 and Windows XP/2000:  </c>The calling process must have the <c>SE_SHUTDOWN_NAME</c> privilege. For more information, see the following Remarks section.</para>
        /// </summary>
        EWX_POWEROFF = 0x00000008,
        /// <summary>
        /// <para>Forces processes to terminate if they do not respond to the <c>WM_QUERYENDSESSION</c> or <c>WM_ENDSESSION</c> message within the timeout interval. For more information,  see the Remarks.</para>
        /// </summary>
        EWX_FORCEIFHUNG = 0x00000010,
        /// <summary>
        /// <para>This flag has no effect if terminal services is enabled. Otherwise, the system does not send the <c>WM_QUERYENDSESSION</c> message. This can cause  applications to lose data. Therefore, you should only use this flag in an emergency.</para>
        /// </summary>
        EWX_QUICKRESOLVE = 0x00000020,
        /// <summary>
        /// <para>Windows 7 and Windows Server 2008 R2:  Shuts down all processes running in the logon session of the process that called the <c>ExitWindowsEx</c> function. Then it restarts any applications that were registered using the <c>RegisterApplicationRestart</c> function. To determine whether the foreground application was restarted, use the  <c>GetSystemMetrics</c> function with  SM_SHUTTINGDOWN. If this returns nonzero, then Windows is using the  <c>EWX_RESTARTAPPS</c> flag to restart processes. This value can only  be specified together with the <c>EWX_REBOOT</c> flag.</para>
        /// <para>In Windows XP, Windows 2000, Windows NT, and Windows Me/98/95:  This value is not supported.  If specified, it is treated as if  the <c>EWX_REBOOT</c> flag were specified alone.</para>
        /// </summary>
        EWX_RESTARTAPPS = 0x00000040,
        /// <summary>
        /// <para>Windows 8:  Shut down and then do a fast boot. This is between a regular shutdown and hibernate with regards to speed and system state.</para>
        /// <para>Windows Vista and Windows Server 2008:  <c>EWX_HYBRID_SHUTDOWN</c> is not supported. The calling process must have  the <c>SE_SHUTDOWN_NAME</c> privilege. For more information,  see the following Remarks section.</para>
        /// </summary>
        EWX_HYBRID_SHUTDOWN = 0x00400000,
        /// <summary>
        /// <para>Shut down and then load the Boot Options menu the next time the computer is restarted. This is an optional flag that must be supplemented by the <c>EWX_RESTART</c> flag.</para>
        /// <para>Windows Vista and Windows Server 2008:  <c>EWX_BOOTOPTIONS</c> is not supported.</para>
        /// </summary>
        EWX_BOOTOPTIONS = 0x01000000,
        /// <summary>
        /// <para>Shutdown and immediately reboot the system when <c>ExitWindowsEx</c> is called by a Windows Store app. This enables Windows Store apps to reboot Windows in those rare cases when it is required by the app. If the  <c>ExitWindowsEx</c> function is not called by a Windows Store app then this flag has no effect and the system  will not shutdown.</para>
        /// </summary>
        EWX_ARSO = 0x04000000,
        /// <summary>
        /// <para>Windows Server 2008 R2, Windows 7, Windows Server 2008, Windows Vista, Windows Server 2003 and Windows XP:  Display a confirmation dialog box if there are antagonistic reasons for the server to shut down.</para>
        /// </summary>
        EWX_CHECK_SAFE_FOR_SERVER = 0x08000000,
        /// <summary>
        /// <para>Windows Server 2008 R2, Windows 7, Windows Server 2008, Windows Vista, Windows Server 2003 and Windows XP:  If this application is forcing processes to terminate during logoff, shutdown, or reboot, the reason code for logoff, shutdown, or reboot should be recorded. Typically, the system shell calls <c>ExitWindowsEx</c> with this flag after  reasonable warning time to the user and applications alike. Also, disregard any  <c>IsHungAppWindow()</c> return value as they might misfire and prevent the <c>WM_QUERYENDSESSION</c> and <c>WM_ENDSESSION</c> messages from being  dispatched.</para>
        /// </summary>
        EWX_SYSTEM_INITIATED = 0x10000000
    }
}

/*
 * Computes the screen names once at type initialization and runs actions on the WinForms UI thread
 * when one exists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace SuperDesktop.LibVlcRelated;

public class WallpaperApi
{
    public static string[] Screens { get; private set; } = Array.Empty<string>();
    static WallpaperApi()
    {
        // Names depend only on the index in Screen.AllScreens order, so screens connected later
        // are not listed.
        Screens = Screen.AllScreens.Select((m,i) => WallpaperDesktopHelper.GetCustomScreenName(i)).ToArray();
    }

    internal static void InvokeIfRequired(Action a)
    {
        // With no open form there is no control to marshal through, so the action runs on the
        // calling thread.
        if (global::System.Windows.Forms.Application.OpenForms.Count == 0)
        {
            a.Invoke();
        }
        else
        {
            var form = global::System.Windows.Forms.Application.OpenForms[0];

            // Invoke blocks until the first open form's thread has run the action.
            if (form.InvokeRequired)
                form.Invoke(a);
            else
                a.Invoke();
        }
    }
}

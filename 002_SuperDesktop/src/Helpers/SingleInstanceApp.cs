/*
 * Wraps the Visual Basic application framework so the program runs as a single instance with
 * visual styles. It keeps running after unhandled exceptions and clears the framework's trace
 * listeners.
 */
using Microsoft.VisualBasic.ApplicationServices;

namespace SuperDesktop.Helpers
{
    public sealed class SingleInstanceApp : WindowsFormsApplicationBase
    {
        private SingleInstanceApp()
        {
            IsSingleInstance = true;
            EnableVisualStyles = true;
            Log.TraceSource.Listeners.Clear();
        }
        protected override bool OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Returning false ends startup here, so the framework never starts its own main form.
            return false;
        }
        protected override bool OnUnhandledException(UnhandledExceptionEventArgs e)
        {
            e.ExitApplication = false;
            return base.OnUnhandledException(e);
        }

        public static readonly SingleInstanceApp Instance = new();
    }
}

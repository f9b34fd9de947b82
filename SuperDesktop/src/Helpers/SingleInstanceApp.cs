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
        public static readonly SingleInstanceApp Instance = new SingleInstanceApp();

        private SingleInstanceApp()
        {
            // Keeps a single process. A second launch is redirected to this instance by the base
            // class.
            this.IsSingleInstance = true;
            EnableVisualStyles = true;
            Log.TraceSource.Listeners.Clear();
        }

        protected override bool OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Returning false ends startup without running a main form.
            return false;
        }

        protected override bool OnUnhandledException(UnhandledExceptionEventArgs e)
        {
            // Keeps the process alive after an unhandled exception instead of exiting.
            e.ExitApplication = false;
            return base.OnUnhandledException(e);
        }
    }
}

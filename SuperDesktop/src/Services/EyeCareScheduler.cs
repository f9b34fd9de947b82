/*
 * Calls the given callback every 15 seconds on the dispatcher of the thread that created it; Start
 * has no effect while the timer is running, and Stop can be called any number of times.
 */
using System;
using System.Windows.Threading;

namespace SuperDesktop.Services
{
    public sealed class EyeCareScheduler
    {
        private readonly DispatcherTimer timer;
        private readonly Action tickAction;

        public EyeCareScheduler(Action tickAction)
        {
            this.tickAction = tickAction;
            timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(15) };
            timer.Tick += (sender, e) => this.tickAction?.Invoke();
        }

        public void Start()
        {
            if (!timer.IsEnabled) timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }
    }
}

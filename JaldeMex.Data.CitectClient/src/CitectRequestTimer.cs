using System;
#if !NETCOREAPP
using System.Timers;
#endif

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    ///     Simple wrapper around <see cref="System.Timers.Timer" /> class, additionally providing <see cref="IDisposable" />
    ///     interface.
    /// </summary>
    internal class CitectRequestTimer : IDisposable
    {
        /// <summary>
        ///     Action to perform on time-out.
        /// </summary>
        private readonly Action timeoutAction;

        /// <summary>
        ///     Timer.
        /// </summary>
        private readonly System.Timers.Timer timer;

        /// <summary>
        ///     Has <see cref="Dispose" /> been called.
        /// </summary>
        private bool disposed;

        public CitectRequestTimer(TimeSpan timeout, Action timeoutAction)
        {
            ThrowHelper.ThrowIfArgumentNull(timeoutAction, "timeoutAction");

            this.timeoutAction = timeoutAction;
            timer = new System.Timers.Timer(timeout.TotalMilliseconds);
        }

        public void Start()
        {
            timer.AutoReset = false;
            timer.Elapsed += TimerOnElapsed;
            timer.Enabled = true;
        }

        public void Stop()
        {
            timer.Enabled = false;
            timer.Elapsed -= TimerOnElapsed;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                timeoutAction();
            }
            catch (ObjectDisposedException)
            {
                // The race condition can happen - when the request is complete right before timer time-outs.
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                Stop();

                timer.Dispose();
            }

            disposed = true;
        }
    }
}

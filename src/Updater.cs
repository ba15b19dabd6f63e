/*
 * Polls the device link in the background for MainWindow. After Start a background thread raises
 * performConfigUpdate once, then performConnectionStatusUpdate about once a second until Stop. Each
 * event is raised synchronously and the next tick waits for it, because the handlers block in
 * Dispatcher.Invoke. Stop only signals and returns at once: it runs on the UI thread, also from
 * inside a status handler while this thread waits on that Invoke, so waiting for the thread there
 * would deadlock.
 */
using System;
using System.Threading;

namespace Bluetooth_Control_Software
{
    /// <summary>
    /// EventArgs of the Updater's events; the handlers read nothing from it.
    /// </summary>
    public class DataEventArgs : EventArgs
    {
    }

    public class Updater
    {
        private const int TICK_MILLISECONDS = 1000;

        private readonly ManualResetEvent stopSignal = new ManualResetEvent(false);

        public event EventHandler<DataEventArgs> performConnectionStatusUpdate;
        public event EventHandler<DataEventArgs> performConfigUpdate;

        public void Start()
        {
            // A background thread, so an updater that is never stopped does not keep the process
            // alive.
            Thread thread = new Thread(Updater_Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            stopSignal.Set();
        }

        private void Updater_Run()
        {
            performConfigUpdate?.Invoke(this, new DataEventArgs());

            // WaitOne returns true as soon as Stop is signalled, also while a handler is still
            // running, so no tick follows a Stop.
            while (stopSignal.WaitOne(TICK_MILLISECONDS) == false)
            {
                performConnectionStatusUpdate?.Invoke(this, new DataEventArgs());
            }
        }
    }
}

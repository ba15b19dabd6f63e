/*
 * The connection poller that MainWindow starts after connecting.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Bluetooth_Control_Software.Tests
{
    public class UpdaterTests
    {
        /// <summary>
        /// The handlers block while the UI thread runs the check, and the lost-connection path
        /// stops the updater from that UI thread; here another thread plays the UI thread.
        /// </summary>
        [Fact]
        public void ConfigOnceThenStatusEverySecond_StopFromInsideAStatusHandlerEndsThem()
        {
            Updater updater = new Updater();
            int configUpdates = 0;
            int statusUpdates = 0;
            bool stopReturned = false;
            bool onBackgroundThread = false;
            TimeSpan thirdTick = TimeSpan.Zero;
            ManualResetEventSlim stopped = new ManualResetEventSlim();
            Stopwatch stopWatch = Stopwatch.StartNew();

            updater.performConfigUpdate += (s, e) => Interlocked.Increment(ref configUpdates);
            updater.performConnectionStatusUpdate += (s, e) =>
            {
                if (Interlocked.Increment(ref statusUpdates) == 3)
                {
                    thirdTick = stopWatch.Elapsed;
                    onBackgroundThread = Thread.CurrentThread.IsBackground;
                    stopReturned = Task.Run(updater.Stop).Wait(TimeSpan.FromSeconds(5));
                    stopped.Set();
                }
            };
            updater.Start();

            Assert.True(stopped.Wait(TimeSpan.FromSeconds(10)));
            Thread.Sleep(2500);

            Assert.True(stopReturned);
            Assert.True(onBackgroundThread);
            Assert.Equal(1, configUpdates);
            Assert.Equal(3, statusUpdates);
            Assert.True(thirdTick > TimeSpan.FromSeconds(2.5), "third tick after " + thirdTick);
        }
    }
}

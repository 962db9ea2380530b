using System;
using System.Threading;

namespace Tests
{
    static class Wait
    {
        //The libraries parse their answers on thread-pool callbacks: waits up to five seconds
        //(or the time given) for what a test expects, and returns whether it came.
        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > deadline) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        //Keeps every thread of the pool busy for a while, as a calling program's own work may, so that
        //the libraries' reads wait: work items are queued until one has to wait for a thread.
        public static void KeepThreadPoolBusy(int milliseconds)
        {
            ManualResetEvent free = new ManualResetEvent(false);
            int queued = 0, started = 0;
            do
            {
                queued++;
                ThreadPool.QueueUserWorkItem(state => { Interlocked.Increment(ref started); free.WaitOne(); });
            } while (Until(() => started == queued, 100));
            new Thread(() => { Thread.Sleep(milliseconds); free.Set(); }).Start();
        }
    }
}

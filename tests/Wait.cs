using System;
using System.Threading;

namespace Tests
{
    static class Wait
    {
        //The libraries parse their answers on thread-pool callbacks: waits up to five seconds
        //for what a test expects, and returns whether it came.
        public static bool Until(Func<bool> condition)
        {
            DateTime deadline = DateTime.Now.AddSeconds(5);
            while (!condition())
            {
                if (DateTime.Now > deadline) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}

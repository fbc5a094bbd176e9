// Stand-in for Amib.Threading's SmartThreadPool: a work-item pool that runs queued items on at most
// MaxThreads worker threads and can wait until every item, those queued by other items included, is done.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Amib.Threading
{
    public class SmartThreadPool
    {
        private readonly object lock_ = new object();
        private readonly Queue<Action> queue_ = new Queue<Action>();
        private int workers_;
        private int pending_;

        public int MinThreads { get; set; }
        public int MaxThreads { get; set; }

        public void QueueWorkItem<T1, T2, T3>(Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
        {
            lock (lock_)
            {
                queue_.Enqueue(() => action(arg1, arg2, arg3));
                ++pending_;
                if (workers_ < Math.Max(1, MaxThreads))
                {
                    ++workers_;
                    new Thread(Work) { IsBackground = true }.Start();
                }
            }
        }

        public void WaitForIdle()
        {
            lock (lock_)
            {
                while (pending_ != 0)
                {
                    Monitor.Wait(lock_);
                }
            }
        }

        private void Work()
        {
            while (true)
            {
                Action item;
                lock (lock_)
                {
                    if (queue_.Count == 0)
                    {
                        --workers_;
                        return;
                    }
                    item = queue_.Dequeue();
                }
                try
                {
                    item();
                }
                catch (Exception)
                {
                    // A failing item must not stop the pool or WaitForIdle.
                }
                lock (lock_)
                {
                    if (--pending_ == 0)
                    {
                        Monitor.PulseAll(lock_);
                    }
                }
            }
        }
    }
}

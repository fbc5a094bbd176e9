using System.Collections.Generic;
using System.Windows.Forms;

namespace Box.Client
{
    public static class ControlExtensions
    {
        private static readonly Queue<System.Action> queued_ = new Queue<System.Action>();

        public static void UIThread(this Control @this, System.Action code)
        {
            // Off the UI thread the delegate is queued and this returns before it runs; on the UI
            // thread it runs synchronously. Mono may run posted delegates out of order, so each
            // post runs the oldest queued delegate.
            if (@this.InvokeRequired)
            {
               lock (queued_)
               {
                   queued_.Enqueue(code);
               }
               @this.BeginInvoke(RunOldest);
               return;
            }
            code.Invoke();            
        }

        private static void RunOldest()
        {
            System.Action code;
            lock (queued_)
            {
                code = queued_.Dequeue();
            }
            code();
        }
    }
}

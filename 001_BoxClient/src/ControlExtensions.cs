using System.Windows.Forms;

namespace Box.Client
{
    public static class ControlExtensions
    {
        public static void UIThread(this Control @this, System.Action code)
        {
            // Off the UI thread the delegate is queued and this returns before it runs; on the UI
            // thread it runs synchronously.
            if (@this.InvokeRequired)
            {
               @this.BeginInvoke(code);
               return;
            }
            code.Invoke();            
        }
    }
}

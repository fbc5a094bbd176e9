/*
 * Entry point and shared output for the client. Main reads the options, builds the window,
 * optionally starts a sync, runs the message loop and saves user settings on the way out, even
 * after an error. WriteLogLine and the progress methods go through the window once it exists.
 * Before that, log lines go to the console and to a buffer.
 */
using System;
using System.Windows.Forms;
using System.Text;

namespace Box.Client
{
    class Program
    {
        private static ClientGui gui_ = null;
        private static StringBuilder backupLog_ = new StringBuilder();

        [STAThreadAttribute]
        static void Main(string[] args)
        {
            try
            {
                Options settings = Options.ParseArguments(args);
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                gui_ = new ClientGui(settings.RootDir, settings.AuthToken);
                gui_.EnableButtons(!settings.DisableGui);
                if (settings.Sync)
                {
                    gui_.AutoHide = true;
                    // The window handle must exist before the sync starts, so that its log and
                    // progress calls from worker threads are marshalled to the UI thread.
                    _ = gui_.Handle;
                    gui_.DoSync();
                }

                WriteLogLine("Ready.");
                Application.Run(gui_);
            }
            catch (Exception e)
            {
                WriteLogLine("Error: {0}", e.Message);
            }
            finally
            {
                // Runs whether Main succeeded or not, so settings changed during the session are
                // kept.
                User.Default.Save();
            }
        }

        public static void WriteLogLine(string format, params object[] arg)
        {
            if (gui_ != null)
            {
                // Lines logged before the window existed are sent first, as one block, so none are
                // lost.
                if (backupLog_.Length != 0)
                {
                    gui_.WriteLogLine(backupLog_.ToString());
                    backupLog_ = new StringBuilder();
                }

                gui_.WriteLogLine(format, arg);
            }
            else
            {
                string line = string.Format(format, arg);

                // Buffered so the window can show these lines later.
                backupLog_.AppendLine(line);
                Console.WriteLine(line);
            }
        }

        public static void IncrementProgress(int value)
        {
            // Without a window, progress updates are dropped; the other progress methods do the
            // same.
            if (gui_ != null)
            {
                gui_.IncrementProgress(value);
            }
        }

        public static void SetMaxProgressValue(int value)
        {
            if (gui_ != null)
            {
                gui_.SetMaxProgressValue(value);
            }
        }

        public static void SetInfiniteProgress(bool value)
        {
            if (gui_ != null)
            {
                gui_.SetInfiniteProgress(value);
            }
        }

        /// <summary>
        /// Runs code up to retriesCount times. With 3, two failures are logged as retries and the
        /// third rethrows. With 0, code never runs, and a negative count keeps retrying.
        /// </summary>
        public static void CodeWithRetries(System.Action code, int retriesCount)
        {
            while (retriesCount-- != 0)
            {
                try
                {
                    code();
                    break;
                }
                catch (Exception)
                {
                    if (retriesCount == 0)
                    {
                        throw;
                    }
                    Program.WriteLogLine("Retrying...\r\n");
                }
            }
        }
    }
}

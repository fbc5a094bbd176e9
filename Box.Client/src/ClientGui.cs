/*
 * Shows a window that drives folder synchronization through a BoxClient, with the local folder, a
 * log, a status line, a progress bar and settings bound to User.Default. DoSync turns the single
 * sync button into a stop button and runs SyncFolder on a thread-pool thread. AsyncOpComplete then
 * reports the outcome and puts the button back. The public log and progress methods wrap their
 * control access in UIThread. progressValue_ is shared by the progress methods to remember the bar
 * position while marquee mode fills the bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Box.Client;
using System.Text.RegularExpressions;
namespace Box.Client
{
    /// <summary>
    /// Gui for the Box client app
    /// </summary>
    public class ClientGui : Form
    {
        /// <summary>
        /// Created in the constructor from the auth token; syncs, folder moves, logout and setting
        /// changes go through it, and its ErrorsCount decides the completion message.
        /// </summary>
        private BoxClient client_;
        /// <summary>
        /// Colour that path_ gets back once a red, invalid path becomes valid; it holds Black only
        /// until the first save.
        /// </summary>
        private Color normalBackColor_ = Color.Black;
        internal string defaultCaption_;
        /// <summary>
        /// When true, the form closes itself as soon as a sync completes.
        /// </summary>
        public bool AutoHide = false;

        /// <summary>
        /// Matches the signature of client_.SyncFolder, so that method can be started with
        /// BeginInvoke and finished with EndInvoke.
        /// </summary>
        public delegate void AsyncMethodCaller(string path, long folderId);
        /// <summary>
        /// The button state before the last real change. The constructor moves false to true, so
        /// this is false; DoSync moves true to false, so this is true, and completion restores
        /// true.
        /// </summary>
        private bool prevButtonsState_;
        /// <summary>
        /// True means the button starts a sync, and false means it stops one.
        /// </summary>
        private bool currButtonsState_;
        
        /// <summary>
        /// Bar position kept aside while the marquee style pins Value at Maximum.
        /// </summary>
        private int progressValue_;

        private System.ComponentModel.IContainer components = null;
        private Label pathLabel_;
        private TextBox path_;
        private TextBox logBox_;
        private Label statusLabel_;
        private ProgressBar progressBar_;
        private Label label2;
        private NumericUpDown maxThreads_;
        private NumericUpDown maxRetriesCount_;
        private Label label3;
        private Button clearLogButton_;
        private Button syncButton_;
        private TabControl tabControl1;
        private TabPage logTab_;
        private TabPage settingsTab_;
        private GroupBox groupBox2;
        private GroupBox groupBox1;
        private Label label1;
        private Label label4;
        private CheckBox excludeHiveFiles_;
        private Button browseForPath_;
        private GroupBox groupBox3;
        private TextBox loginName_;
        private Label label5;
        private Button logoutButton_;

        /// <summary>
        /// Must run first: the controls and the designer caption it sets are read below.
        /// </summary>
        public ClientGui(string rootDir, string authToken)
        {
            // Data binding already loads path_ from User.Default.CheckoutPath; the next
            // assignments replace that value.
            InitializeComponent();
            
            // Captured once so UpdateLoginName rebuilds the caption from it instead of appending a
            // second suffix.
            defaultCaption_ = Text;
            // Setting Path raises TextChanged, which writes the full path back to
            // User.Default.CheckoutPath.
            Path = rootDir;
            
            // The client must exist before UpdateLoginName, which reads its Account.
            client_ = new BoxClient(authToken);
            UpdateLoginName();

            // currButtonsState_ starts false, so this call always goes through and attaches the
            // only Click handler syncButton_ has.
            EnableButtons(true);
        }

        /// <summary>
        /// Builds the caption from the saved one, for example "&lt;caption&gt; - &lt;email&gt;", so
        /// repeated calls after logout never stack suffixes.
        /// </summary>
        private void UpdateLoginName()
        {
            loginName_.Text = client_.Account.Email;
            Text = defaultCaption_ + " - " + loginName_.Text;
        }

        public string Path
        {
            get { return path_.Text; }
            set 
            {
                // Null or empty clears the box; anything else is resolved against the current
                // directory, which can throw on malformed paths.
                if (String.IsNullOrEmpty(value))
                {
                    path_.Text = "";
                    return;
                }
                // A relative value such as "Box" becomes an absolute path under the process's
                // current directory.
                path_.Text = System.IO.Path.GetFullPath(value); 
            }
        }

        private void path__TextChanged(object sender, EventArgs e)
        {
            // Every change is written to the setting, including an empty string.
            User.Default.CheckoutPath = path_.Text;
        }

        /// <summary>
        /// Needs a drive ("C:") or UNC share ("\\server\share") plus at least one folder: "C:\Box"
        /// matches, "C:\" does not. A rooted folder below "/" matches too, "/" alone does not.
        /// </summary>
        private static bool IsValidPath(string path)
        {
            // The folder part excludes the characters / : * ? " < > | but not backslashes, so
            // "C:\Box\Sub" matches as a single run and a trailing backslash is accepted.
            Regex r = new Regex(@"^([a-zA-Z]\:|\\\\[^\/\\:*?""<>|]+\\[^\/\\:*?""<>|]+)(\\[^\/:*?""<>|]+)$|^(/[^/]+)+/?$");
            return r.IsMatch(path);
        }

        /// <summary>
        /// browseForPath_ has CausesValidation off, so the folder picker can still be opened while
        /// the box holds an invalid path.
        /// </summary>
        private void path__Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!IsValidPath(Path))
            {
                // Cancelling keeps focus in path_ until the path is valid.
                e.Cancel = true;
                // Save the colour only when not already red, so red is never stored as the colour
                // to restore.
                if (path_.BackColor != Color.Red)
                {
                    normalBackColor_ = path_.BackColor;
                    path_.BackColor = Color.Red;
                }
            }
            else if (path_.BackColor == Color.Red)
            {
                path_.BackColor = normalBackColor_;
            }
        }

        /// <summary>
        /// Only errors raised while starting the sync are caught here; errors from SyncFolder
        /// itself surface in AsyncOpComplete.
        /// </summary>
        private void syncStart_Click(object sender, EventArgs e)
        {
            try
            {
                DoSync();
            }
            catch (Exception ex)
            {
                Program.WriteLogLine("Synchronization failed. Error: {0}", ex.Message);
            }
        }

        private void syncStop_Click(object sender, EventArgs e)
        {
            try
            {

                InterruptionPointsManager.CancelCurrentOperation();
                // Stays disabled until EnableButtons runs on completion and re-enables it.
                syncButton_.Enabled = false;
                StatusText = "Stopping...";
            }
            catch (Exception ex)
            {
                Program.WriteLogLine("Synchronization failed. Error: {0}", ex.Message);
            }
        }

        public void DoSync()
        {
            // The button switches to stop mode before the worker starts, so a fast completion
            // cannot restore it before the switch.
            EnableButtons(false);
            WriteLogLine("\r\n--------------------------------------------------------------------------");
            
            StatusText = "Synchronizing...";


            AsyncMethodCaller caller = new AsyncMethodCaller(client_.SyncFolder);
            // SyncFolder runs on a thread-pool thread; the state string becomes the operation name
            // in the completion message.
            caller.BeginInvoke(this.Path, 0, new AsyncCallback(AsyncOpComplete), "Synchronization");

        }                 

        /// <summary>
        /// Called on the worker thread, so all form access is marshalled through UIThread.
        /// </summary>
        private void AsyncOpComplete(IAsyncResult ar)
        {
            // EndInvoke rethrows any exception that SyncFolder threw; counting it in ErrorsCount
            // makes the completion text report failure.
            try
            {
                ((AsyncMethodCaller)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                Program.WriteLogLine("Synchronization failed. Error: {0}", ex.Message);
                ++client_.ErrorsCount;
            }
            this.UIThread(delegate
            {
                // AsyncState is the "Synchronization" string that DoSync passed to BeginInvoke.
                StatusText = ComposeCompletionState((string)ar.AsyncState);
                SetInfiniteProgress(false);
                if (AutoHide) this.Close();
                // Restores the state saved when DoSync switched the buttons off.
                EnableButtons(prevButtonsState_);
            });
        }

        public void EnableButtons(bool newState)
        {
            // Skipping repeats keeps prevButtonsState_ from being overwritten with the current
            // state.
            if (currButtonsState_ == newState) return;
            prevButtonsState_ = currButtonsState_;

            browseForPath_.Enabled = newState;
            // The button is enabled in both modes, which undoes the disable that syncStop_Click
            // applies.
            syncButton_.Enabled = true;

            // Removing both handlers (a no-op if absent) before adding one keeps exactly one
            // attached.
            syncButton_.Click -= syncStart_Click;
            syncButton_.Click -= syncStop_Click;
            if (newState)
            {
                syncButton_.Text = "Sync now";
                syncButton_.Click += syncStart_Click;
            }
            else
            {
                syncButton_.Text = "Stop sync";
                syncButton_.Click += syncStop_Click;
            }
          
            currButtonsState_ = newState;
        }

        /// <summary>
        /// Write-only: each status is shown on the label and also passed to Program.WriteLogLine.
        /// </summary>
        public string StatusText
        {
            set
            {
                statusLabel_.Text = value;
                Program.WriteLogLine(value);
            }
        }

        private string ComposeCompletionState(string operationName)
        {
            string completionState;
            if (client_.ErrorsCount == 0)
            {
                completionState = operationName + " complete.";
            }
            else
            {
                // E.g. "Synchronization failed with 3 errors. Please try again."
                completionState = operationName + String.Format(" failed with {0} errors. Please try again.", client_.ErrorsCount);
            }
            return completionState;
        }

        /// <summary>
        /// The format is always passed to string.Format, so literal braces must be doubled even
        /// with no arguments.
        /// </summary>
        public void WriteLogLine(string format, params object[] arg)
        {
            // For example, WriteLogLine("{0} files", 5) appends "5 files" followed by a newline.
            string line = string.Format(format + Environment.NewLine, arg);
            // Appending reassigns the whole text, which raises TextChanged and scrolls to the end.
            this.UIThread(delegate { logBox_.Text += line; });
        }

        public void IncrementProgress(int value)
        {
            this.UIThread(delegate
            {
                // In marquee mode the bar is pinned at Maximum, so increments are kept aside and
                // restored when marquee ends.
                if (progressBar_.Style == ProgressBarStyle.Marquee)
                {
                    // For example, with progressValue_ at 40 during marquee, an increment of 5
                    // makes it 45, and the bar shows 45 when marquee ends.
                    progressValue_ += value;
                }
                else
                {
                    // The sum must stay within Maximum; the Value setter throws otherwise. The
                    // kept value follows the bar, so ending a sync leaves the bar where it is.
                    progressValue_ = progressBar_.Value += value;
                }
            });
        }

        public void SetMaxProgressValue(int value)
        {
            this.UIThread(delegate
            {
                // Each sync's total becomes the Maximum, so the bar fills when that sync is done.
                progressBar_.Maximum = value;
                // Both the bar and the kept value restart at zero, so a stale position from an
                // earlier sync is never restored.
                progressBar_.Value = 0;
                progressValue_ = 0;
            });
        }

        public void SetInfiniteProgress(bool value)
        {
            if (value)
            {
                this.UIThread(delegate
                {
                    // Save the real position before filling the bar for the marquee.
                    progressValue_ = progressBar_.Value;
                    // Value is set before Style changes, so the bar is already full when the
                    // marquee starts.
                    progressBar_.Value = progressBar_.Maximum;
                    progressBar_.Style = ProgressBarStyle.Marquee;
                });
            }
            else
            {
                this.UIThread(delegate
                {
                    // The kept position, including increments received during marquee, is written
                    // back before the bar returns to continuous style.
                    progressBar_.Value = progressValue_;
                    progressBar_.Style = ProgressBarStyle.Continuous;
                });
            }
        }

        private void logBox__TextChanged(object sender, EventArgs e)
        {
            // Keeps the newest line in view after each append.
            logBox_.SelectionStart = logBox_.Text.Length;
            logBox_.ScrollToCaret();
            // Refresh repaints at once instead of waiting for the next paint message.
            logBox_.Refresh();
        }

        private void maxThreads__ValueChanged(object sender, EventArgs e)
        {
            // The minimum is derived from the maximum on every change, for example a maximum of 25
            // gives a minimum of 2.5.
            client_.UpdateMinMaxThreads(CalcMinThreadsValue(), maxThreads_.Value);
        }

        private decimal CalcMinThreadsValue()
        {
            // Decimal division keeps the fraction: 70 gives 7, 15 gives 1.5, and below 10 it is 1.
            decimal minThreads = maxThreads_.Value / 10;
            // The designer limits the spinner to 1..70, so the result ranges from 1 to 7.
            return minThreads >= 1 ? minThreads : 1;
        }

        private void maxRetriesCount_ValueChanged(object sender, EventArgs e)
        {
            // The binding also stores the value in User.Default.RetriesCount; this call passes it
            // on to the client.
            client_.UpdateRetriesCount(this.maxRetriesCount_.Value);
        }

        private void clearLogButton__Click(object sender, EventArgs e)
        {
            logBox_.Clear();
        }

        private void browseForPath__Click(object sender, EventArgs e)
        {
            string oldPath = Path;
            try
            {
                // The using declaration disposes the dialog when the method returns, including on
                // the early Cancel return.
                using var dlg = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
                dlg.EnsureReadOnly = false;
                dlg.IsFolderPicker = true;
                dlg.EnsurePathExists = false;
                dlg.EnsureFileExists = false;
                dlg.AllowNonFileSystemItems = false;
                dlg.Multiselect = false;
                // The picker opens at the current folder; an empty Path leaves the start folder to
                // the dialog.
                dlg.InitialDirectory = Path;
                dlg.Title = "Select folder for your Box.Net files";

                if (dlg.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                {
                    // Cancel keeps the old folder; No switches folders without moving files.
                    if (oldPath != dlg.FileName)
                    {
                        var result = MessageBox.Show("Do you want to move existing Box files to the new location?", this.Text, MessageBoxButtons.YesNoCancel);
                        if (result == DialogResult.Cancel) return;
                        // Set before moving so a failed move reaches the catch, which restores
                        // oldPath.
                        Path = dlg.FileName;
                        if (result == DialogResult.Yes)
                        {
                            // Path already holds the normalized new folder, so files move from the
                            // old path to that value.
                            client_.MoveCheckout(oldPath, Path);
                        }
                    }
                } 
            }
            catch(Exception)
            {
                // Any exception, whether from GetFullPath or MoveCheckout, restores the previous
                // folder in the box and therefore in the setting.
                Path = oldPath;
            }
        }

        private void logoutButton__Click(object sender, EventArgs e)
        {
            // The form stays hidden while Logout runs; the name is then refreshed for the account
            // now active.
            Hide();
            client_.Logout();
            UpdateLoginName();
            // The form is shown again only after Logout returns and the caption reflects the
            // current account.
            Show();
        }

        /// <summary>
        /// components is disposed only when it was assigned; InitializeComponent leaves it null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The numeric boxes, path_ and the check box are bound two-way to User.Default with
        /// OnPropertyChanged, and their values are also set directly from the same settings.
        /// syncButton_ gets no Click handler here; the constructor's EnableButtons attaches it. The
        /// BeginInit and EndInit calls bracket the NumericUpDown setup, so Minimum, Maximum and
        /// Value are applied together.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClientGui));
            this.pathLabel_ = new Label();
            this.logBox_ = new TextBox();
            this.statusLabel_ = new Label();
            this.progressBar_ = new ProgressBar();
            this.label2 = new Label();
            this.label3 = new Label();
            this.clearLogButton_ = new Button();
            this.maxRetriesCount_ = new NumericUpDown();
            this.maxThreads_ = new NumericUpDown();
            this.path_ = new TextBox();
            this.syncButton_ = new Button();
            this.tabControl1 = new TabControl();
            this.logTab_ = new TabPage();
            this.settingsTab_ = new TabPage();
            this.groupBox2 = new GroupBox();
            this.excludeHiveFiles_ = new CheckBox();
            this.label1 = new Label();
            this.label4 = new Label();
            this.groupBox1 = new GroupBox();
            this.browseForPath_ = new Button();
            this.logoutButton_ = new Button();
            this.groupBox3 = new GroupBox();
            this.label5 = new Label();
            this.loginName_ = new TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.maxRetriesCount_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxThreads_)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.logTab_.SuspendLayout();
            this.settingsTab_.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // pathLabel_
            // 
            this.pathLabel_.AutoSize = true;
            this.pathLabel_.Location = new Point(12, 9);
            this.pathLabel_.Name = "pathLabel_";
            this.pathLabel_.Size = new Size(49, 13);
            this.pathLabel_.TabIndex = 0;
            this.pathLabel_.Text = "Box files:";
            // 
            // logBox_
            // 
            this.logBox_.AcceptsReturn = true;
            this.logBox_.AcceptsTab = true;
            this.logBox_.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.logBox_.Location = new Point(9, 32);
            this.logBox_.MaxLength = 3276700;
            this.logBox_.Multiline = true;
            this.logBox_.Name = "logBox_";
            this.logBox_.ReadOnly = true;
            this.logBox_.ScrollBars = ScrollBars.Both;
            this.logBox_.Size = new Size(518, 256);
            this.logBox_.TabIndex = 6;
            this.logBox_.WordWrap = false;
            this.logBox_.TextChanged += new EventHandler(this.logBox__TextChanged);
            // 
            // statusLabel_
            // 
            this.statusLabel_.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.statusLabel_.AutoSize = true;
            this.statusLabel_.Location = new Point(319, 357);
            this.statusLabel_.Name = "statusLabel_";
            this.statusLabel_.Size = new Size(38, 13);
            this.statusLabel_.TabIndex = 7;
            this.statusLabel_.Text = "Ready";
            // 
            // progressBar_
            // 
            this.progressBar_.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.progressBar_.Location = new Point(6, 359);
            this.progressBar_.Name = "progressBar_";
            this.progressBar_.Size = new Size(307, 11);
            this.progressBar_.TabIndex = 8;
            this.progressBar_.Value = 100;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(6, 56);
            this.label2.Name = "label2";
            this.label2.Size = new Size(76, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Synchronize in";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(6, 28);
            this.label3.Name = "label3";
            this.label3.Size = new Size(111, 13);
            this.label3.TabIndex = 13;
            this.label3.Text = "If operation failed retry";
            // 
            // clearLogButton_
            // 
            this.clearLogButton_.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.clearLogButton_.Location = new Point(452, 3);
            this.clearLogButton_.Name = "clearLogButton_";
            this.clearLogButton_.Size = new Size(75, 23);
            this.clearLogButton_.TabIndex = 14;
            this.clearLogButton_.Text = "Clear log";
            this.clearLogButton_.UseVisualStyleBackColor = true;
            this.clearLogButton_.Click += new EventHandler(this.clearLogButton__Click);
            // 
            // maxRetriesCount_
            // 
            this.maxRetriesCount_.DataBindings.Add(new Binding("Value", User.Default, "RetriesCount", true, DataSourceUpdateMode.OnPropertyChanged));
            this.maxRetriesCount_.Location = new Point(123, 26);
            this.maxRetriesCount_.Name = "maxRetriesCount_";
            this.maxRetriesCount_.Size = new Size(59, 20);
            this.maxRetriesCount_.TabIndex = 12;
            this.maxRetriesCount_.Value = User.Default.RetriesCount;
            this.maxRetriesCount_.ValueChanged += new EventHandler(this.maxRetriesCount_ValueChanged);
            // 
            // maxThreads_
            // 
            this.maxThreads_.DataBindings.Add(new Binding("Value", User.Default, "MaxThreads", true, DataSourceUpdateMode.OnPropertyChanged));
            this.maxThreads_.Location = new Point(123, 54);
            this.maxThreads_.Maximum = new decimal(new int[] { 70, 0, 0, 0 });
            this.maxThreads_.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.maxThreads_.Name = "maxThreads_";
            this.maxThreads_.Size = new Size(57, 20);
            this.maxThreads_.TabIndex = 11;
            this.maxThreads_.Value = User.Default.MaxThreads;
            this.maxThreads_.ValueChanged += new EventHandler(this.maxThreads__ValueChanged);
            // 
            // path_
            // 
            this.path_.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.path_.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
            this.path_.DataBindings.Add(new Binding("Text", User.Default, "CheckoutPath", true, DataSourceUpdateMode.OnPropertyChanged));
            this.path_.Location = new Point(67, 6);
            this.path_.Name = "path_";
            this.path_.ReadOnly = true;
            this.path_.Size = new Size(290, 20);
            this.path_.TabIndex = 1;
            this.path_.Text = User.Default.CheckoutPath;
            this.path_.TextChanged += new EventHandler(this.path__TextChanged);
            this.path_.Validating += new System.ComponentModel.CancelEventHandler(this.path__Validating);
            // 
            // syncButton_
            // 
            this.syncButton_.Location = new Point(391, 3);
            this.syncButton_.Name = "syncButton_";
            this.syncButton_.Size = new Size(80, 22);
            this.syncButton_.TabIndex = 3;
            this.syncButton_.Text = "Sync now";
            this.syncButton_.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabControl1.Controls.Add(this.logTab_);
            this.tabControl1.Controls.Add(this.settingsTab_);
            this.tabControl1.Location = new Point(2, 33);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(541, 320);
            this.tabControl1.TabIndex = 15;
            // 
            // logTab_
            // 
            this.logTab_.Controls.Add(this.logBox_);
            this.logTab_.Controls.Add(this.clearLogButton_);
            this.logTab_.Location = new Point(4, 22);
            this.logTab_.Name = "logTab_";
            this.logTab_.Padding = new Padding(3);
            this.logTab_.Size = new Size(533, 294);
            this.logTab_.TabIndex = 0;
            this.logTab_.Text = "Log";
            this.logTab_.UseVisualStyleBackColor = true;
            // 
            // settingsTab_
            // 
            this.settingsTab_.Controls.Add(this.groupBox3);
            this.settingsTab_.Controls.Add(this.groupBox2);
            this.settingsTab_.Controls.Add(this.groupBox1);
            this.settingsTab_.Location = new Point(4, 22);
            this.settingsTab_.Name = "settingsTab_";
            this.settingsTab_.Padding = new Padding(3);
            this.settingsTab_.Size = new Size(533, 294);
            this.settingsTab_.TabIndex = 1;
            this.settingsTab_.Text = "Settings";
            this.settingsTab_.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.excludeHiveFiles_);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.maxThreads_);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.maxRetriesCount_);
            this.groupBox2.Location = new Point(9, 6);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(298, 119);
            this.groupBox2.TabIndex = 13;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Synchronization settings";
            // 
            // excludeHiveFiles_
            // 
            this.excludeHiveFiles_.AutoSize = true;
            this.excludeHiveFiles_.Checked = User.Default.ExcludeHiveFiles;
            this.excludeHiveFiles_.DataBindings.Add(new Binding("Checked", User.Default, "ExcludeHiveFiles", true, DataSourceUpdateMode.OnPropertyChanged));
            this.excludeHiveFiles_.Location = new Point(9, 83);
            this.excludeHiveFiles_.Name = "excludeHiveFiles_";
            this.excludeHiveFiles_.Size = new Size(113, 17);
            this.excludeHiveFiles_.TabIndex = 15;
            this.excludeHiveFiles_.Text = "Exclude Hive Files";
            this.excludeHiveFiles_.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(188, 56);
            this.label1.Name = "label1";
            this.label1.Size = new Size(42, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "threads";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(188, 28);
            this.label4.Name = "label4";
            this.label4.Size = new Size(31, 13);
            this.label4.TabIndex = 14;
            this.label4.Text = "times";
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new Point(9, 206);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(298, 67);
            this.groupBox1.TabIndex = 12;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Network bandwidth";
            this.groupBox1.Visible = false;
            // 
            // browseForPath_
            // 
            this.browseForPath_.CausesValidation = false;
            this.browseForPath_.Location = new Point(363, 6);
            this.browseForPath_.Name = "browseForPath_";
            this.browseForPath_.Size = new Size(22, 19);
            this.browseForPath_.TabIndex = 16;
            this.browseForPath_.Text = "...";
            this.browseForPath_.UseVisualStyleBackColor = true;
            this.browseForPath_.Click += new EventHandler(this.browseForPath__Click);
            // 
            // logoutButton_
            // 
            this.logoutButton_.Location = new Point(217, 14);
            this.logoutButton_.Name = "logoutButton_";
            this.logoutButton_.Size = new Size(75, 23);
            this.logoutButton_.TabIndex = 14;
            this.logoutButton_.Text = "Logout";
            this.logoutButton_.UseVisualStyleBackColor = true;
            this.logoutButton_.Click += new EventHandler(this.logoutButton__Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.loginName_);
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Controls.Add(this.logoutButton_);
            this.groupBox3.Location = new Point(9, 132);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(298, 68);
            this.groupBox3.TabIndex = 15;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Account";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(7, 20);
            this.label5.Name = "label5";
            this.label5.Size = new Size(32, 13);
            this.label5.TabIndex = 15;
            this.label5.Text = "User:";
            // 
            // loginName_
            // 
            this.loginName_.Location = new Point(45, 17);
            this.loginName_.Name = "loginName_";
            this.loginName_.ReadOnly = true;
            this.loginName_.Size = new Size(166, 20);
            this.loginName_.TabIndex = 16;
            // 
            // ClientGui
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(549, 382);
            this.Controls.Add(this.browseForPath_);
            this.Controls.Add(this.statusLabel_);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.progressBar_);
            this.Controls.Add(this.syncButton_);
            this.Controls.Add(this.path_);
            this.Controls.Add(this.pathLabel_);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new Size(565, 205);
            this.Name = "ClientGui";
            this.Text = "GalroRen - Box.Net Client";
            ((System.ComponentModel.ISupportInitialize)(this.maxRetriesCount_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxThreads_)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.logTab_.ResumeLayout(false);
            this.logTab_.PerformLayout();
            this.settingsTab_.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

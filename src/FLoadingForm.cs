/*
 * Shows a borderless splash window with a picture and a message while a caller-supplied delegate
 * runs on a BackgroundWorker. The worker starts when the form is shown, and the delegate can post
 * status text through SetProcessMessage, which ReportProgress carries back to the UI thread. When
 * the delegate finishes, any exception text is appended to err_msg and DialogResult is set to OK,
 * which closes the form if it was opened modally.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace PluginInterface
{
    public partial class FLoadingForm : Form
    {
        public TheProcess theProcess;
        public TheActionIfSucceed theActionIfSucceed;
        public TheActionIfErrorOccured theActionIfErrorOccured;
        public bool IsProcessDone;
        /// <summary>
        /// Passed as the percentage on each report and incremented once per report, so it counts
        /// messages rather than measuring progress.
        /// </summary>
        private int progressCounter;
        private IContainer components;
        private PictureEdit pictureLoading;
        private Panel panelRight;
        private Panel panelBottom;
        private Panel panelLeft;
        private Panel panelTop;
        private BackgroundWorker backgroundWorker;
        private Label lblMessage;
        private string errorMessage = string.Empty;
        private string successMessage = string.Empty;

        public FLoadingForm(TheProcess _theProcess, string message)
        {
            IsProcessDone = false;
            InitializeComponent();
            pictureLoading.Image = (Image)_static.rm.GetObject(StringTable.GetString(-1777185627));
            StartPosition = FormStartPosition.CenterScreen;
            lblMessage.Text = message;
            theProcess = _theProcess;
        }

        public FLoadingForm(TheProcess _theProcess, TheActionIfSucceed _theActionIfSucceed, string message)
        {
            IsProcessDone = false;
            InitializeComponent();
            pictureLoading.Image = (Image)_static.rm.GetObject(StringTable.GetString(-1777185627));
            StartPosition = FormStartPosition.CenterScreen;
            lblMessage.Text = message;
            theProcess = _theProcess;
            theActionIfSucceed = _theActionIfSucceed;
        }

        public FLoadingForm(TheProcess _theProcess, TheActionIfSucceed _theActionIfSucceed, TheActionIfErrorOccured _theActionIfErrorOccured, string message)
        {
            IsProcessDone = false;
            InitializeComponent();
            pictureLoading.Image = (Image)_static.rm.GetObject(StringTable.GetString(-1777185627));
            StartPosition = FormStartPosition.CenterScreen;
            lblMessage.Text = message;
            theProcess = _theProcess;
            theActionIfSucceed = _theActionIfSucceed;
            theActionIfErrorOccured = _theActionIfErrorOccured;
        }

        /// <summary>
        /// The setter appends the StringTable separator followed by the value instead of replacing
        /// the text, so repeated assignments build up a list. The getter drops the first two
        /// characters when they equal that separator.
        /// </summary>
        public string err_msg
        {
            get
            {
                if (errorMessage.Length > 0 && errorMessage.Substring(0, 2) == StringTable.GetString(-1777185606))
                {
                    return errorMessage.Substring(2);
                }
                return errorMessage;
            }
            set
            {
                errorMessage = errorMessage + StringTable.GetString(-1777185606) + value;
            }
        }

        public string success_msg
        {
            get { return successMessage; }
            set { successMessage = value; }
        }

        private void FLoadingForm_Load(object sender, EventArgs e)
        {
        }

        private void FLoadingForm_Shown(object sender, EventArgs e)
        {
            // Assigning empty still appends one separator, so the stored text is not empty once
            // the form has been shown. The worker is started only after the window is visible.
            err_msg = string.Empty;
            backgroundWorker.RunWorkerAsync();
        }

        private void FLoadingForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            IsProcessDone = true;
            if (backgroundWorker.IsBusy)
            {
                // CancelAsync only raises the worker's cancellation flag and does not stop a
                // delegate that is already running.
                backgroundWorker.CancelAsync();
                backgroundWorker.Dispose();
            }
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            progressCounter = 0;
            // An exception thrown here is caught by BackgroundWorker and handed to
            // RunWorkerCompleted as e.Error.
            theProcess.Invoke();
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsProcessDone = true;
            if (e.Error != null)
            {
                err_msg = e.Error.Message;
            }
            // This is set even after an error, so callers have to read err_msg to tell failure
            // from success.
            DialogResult = DialogResult.OK;
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressHandlerState state = new ProgressHandlerState();
            state.Owner = this;
            state.ProgressEventArgs = e;
            progressCounter++;
            lblMessage.Invoke(new Action(state.ShowProgress));
        }

        public void SetProcessMessage(string msg)
        {
            // Callable from theProcess on the worker thread. ProgressChanged then raises on the UI
            // side, and msg travels as UserState.
            backgroundWorker.ReportProgress(progressCounter, msg);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FLoadingForm));
            pictureLoading = new PictureEdit();
            lblMessage = new Label();
            panelRight = new Panel();
            panelBottom = new Panel();
            panelLeft = new Panel();
            panelTop = new Panel();
            backgroundWorker = new BackgroundWorker();
            ((ISupportInitialize)pictureLoading.Properties).BeginInit();
            this.SuspendLayout();
            // 
            // pictureLoading
            // 
            pictureLoading.EditValue = resources.GetObject(StringTable.GetString(-1777185659));
            pictureLoading.Location = new Point(15, 13);
            pictureLoading.Name = StringTable.GetString(-1777185634);
            pictureLoading.Properties.BorderStyle = BorderStyles.NoBorder;
            pictureLoading.Size = new Size(160, 141);
            pictureLoading.TabIndex = 8;
            // 
            // lblMessage
            // 
            lblMessage.BackColor = Color.Transparent;
            lblMessage.Font = new Font(StringTable.GetString(-1777185551), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblMessage.ForeColor = Color.White;
            lblMessage.Location = new Point(5, 164);
            lblMessage.Name = StringTable.GetString(-1777185540);
            lblMessage.Size = new Size(180, 45);
            lblMessage.TabIndex = 7;
            lblMessage.Text = StringTable.GetString(-1777185587);
            lblMessage.TextAlign = ContentAlignment.TopCenter;
            // 
            // panelRight
            // 
            panelRight.Location = new Point(168, 13);
            panelRight.Name = StringTable.GetString(-1777185738);
            panelRight.Size = new Size(10, 143);
            panelRight.TabIndex = 9;
            // 
            // panelBottom
            // 
            panelBottom.Location = new Point(12, 150);
            panelBottom.Name = StringTable.GetString(-1777185787);
            panelBottom.Size = new Size(166, 10);
            panelBottom.TabIndex = 10;
            // 
            // panelLeft
            // 
            panelLeft.Location = new Point(12, 13);
            panelLeft.Name = StringTable.GetString(-1777185776);
            panelLeft.Size = new Size(10, 143);
            panelLeft.TabIndex = 10;
            // 
            // panelTop
            // 
            panelTop.Location = new Point(12, 11);
            panelTop.Name = StringTable.GetString(-1777185761);
            panelTop.Size = new Size(166, 10);
            panelTop.TabIndex = 11;
            // 
            // backgroundWorker
            // 
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            // 
            // FLoadingForm
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(0, 174, 59);
            this.ClientSize = new Size(190, 214);
            this.Controls.Add(lblMessage);
            this.Controls.Add(panelTop);
            this.Controls.Add(panelLeft);
            this.Controls.Add(panelBottom);
            this.Controls.Add(panelRight);
            this.Controls.Add(pictureLoading);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = StringTable.GetString(-1777185686);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = StringTable.GetString(-1777185686);
            this.FormClosed += new FormClosedEventHandler(FLoadingForm_FormClosed);
            this.Load += new EventHandler(FLoadingForm_Load);
            this.Shown += new EventHandler(FLoadingForm_Shown);
            ((ISupportInitialize)pictureLoading.Properties).EndInit();
            this.ResumeLayout(false);
        }

        private sealed partial class ProgressHandlerState
        {
            /// <summary>
            /// Holds the form and the event arguments for ShowProgress, which runs on the label's
            /// thread through Invoke.
            /// </summary>
            public FLoadingForm Owner;
            public ProgressChangedEventArgs ProgressEventArgs;
        }

        public delegate void TheActionIfErrorOccured();

        public delegate void TheActionIfSucceed();

        public delegate void TheProcess();
    }
}

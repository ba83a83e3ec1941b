/*
 * A modal dialog that returns OK only when the SHA-256 hash of the typed password equals an
 * expected hash. Cancel or Esc closes it with Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace PluginInterface
{
    public class FPasswordPromt : FormPlugin
    {
        private IContainer components;
        private Panel panelButtons;
        private SimpleButton btnCancel;
        private SimpleButton btnOk;
        private LabelControl lblPassword;
        private TextBox txtPassword;
        public LabelControl lbMessage;
        /// <summary>
        /// When non-empty, the OK button checks against today's daily password instead of the fixed
        /// hash from StringTable.
        /// </summary>
        public string action_name = string.Empty;

        public FPasswordPromt()
        {
            InitializeComponent();
        }

        private void FPasswordPromt_Load(object sender, EventArgs e)
        {
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string expectedHash = StringTable.GetString(-1777185665);
            if (action_name != string.Empty)
            {
                // GetDailyPwd receives DateTime.Now, so the accepted password depends on the local
                // date.
                expectedHash = FormPlugin.getHashSha256(FormPlugin.GetDailyPwd(DateTime.Now));
            }
            // Both sides are hash strings from getHashSha256. On a mismatch, a message box appears
            // and the dialog stays open.
            if (FormPlugin.getHashSha256(txtPassword.Text) == expectedHash)
            {
                DialogResult = DialogResult.OK;
                return;
            }
            MessageBox.Show(StringTable.GetString(-1777185404));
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
            panelButtons = new Panel();
            btnOk = new SimpleButton();
            btnCancel = new SimpleButton();
            lblPassword = new LabelControl();
            txtPassword = new TextBox();
            lbMessage = new LabelControl();
            panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelButtons
            // 
            panelButtons.BorderStyle = BorderStyle.FixedSingle;
            panelButtons.Controls.Add(btnOk);
            panelButtons.Controls.Add(btnCancel);
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Location = new Point(0, 151);
            panelButtons.Name = StringTable.GetString(-1777185738);
            panelButtons.Size = new Size(326, 45);
            panelButtons.TabIndex = 1;
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOk.ButtonStyle = BorderStyles.Simple;
            btnOk.Location = new Point(131, 10);
            btnOk.Name = StringTable.GetString(-1777185291);
            btnOk.Size = new Size(102, 23);
            btnOk.TabIndex = 1;
            btnOk.Text = StringTable.GetString(-1777185344);
            btnOk.Click += new EventHandler(btnOk_Click);
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.ButtonStyle = BorderStyles.Simple;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(239, 10);
            btnCancel.Name = StringTable.GetString(-1777185321);
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 0;
            btnCancel.Text = StringTable.GetString(-1777185500);
            // 
            // lblPassword
            // 
            lblPassword.Appearance.Font = new Font(StringTable.GetString(-1777185551), 10f);
            lblPassword.Location = new Point(66, 92);
            lblPassword.Name = StringTable.GetString(-1777185481);
            lblPassword.Size = new Size(60, 16);
            lblPassword.TabIndex = 2;
            lblPassword.Text = StringTable.GetString(-1777185525);
            // 
            // txtPassword
            // 
            txtPassword.Font = new Font(StringTable.GetString(-1777185551), 10f);
            txtPassword.Location = new Point(132, 89);
            txtPassword.Name = StringTable.GetString(-1777185436);
            txtPassword.PasswordChar = '*';
            txtPassword.Size = new Size(100, 24);
            txtPassword.TabIndex = 0;
            // 
            // lbMessage
            // 
            lbMessage.Appearance.Font = new Font(StringTable.GetString(-1777185551), 10f);
            lbMessage.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            lbMessage.AutoSizeMode = LabelAutoSizeMode.Vertical;
            lbMessage.Location = new Point(16, 12);
            lbMessage.Name = StringTable.GetString(-1777185419);
            lbMessage.Size = new Size(298, 32);
            lbMessage.TabIndex = 5;
            lbMessage.Text = StringTable.GetString(-1777185467);
            // 
            // FPasswordPromt
            // 
            this.AcceptButton = btnOk;
            this.Appearance.BackColor = Color.White;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = btnCancel;
            this.ClientSize = new Size(326, 196);
            this.Controls.Add(lbMessage);
            this.Controls.Add(txtPassword);
            this.Controls.Add(lblPassword);
            this.Controls.Add(panelButtons);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.GetString(-1777185040);
            this.Text = StringTable.GetString(-1777185081);
            this.Load += new EventHandler(FPasswordPromt_Load);
            panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

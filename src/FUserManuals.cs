/*
 * Lists the manuals whose module_form equals target_module_form, showing their titles and keeping
 * each file path as the item's value, and hands the chosen path to the operating system to open.
 * target_module_form must be set before the form loads, because only Load reads it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace PluginInterface
{
    /// <summary>
    /// The user manuals stored for one module form (target_module_form), opened with F1 from the
    /// module. The chosen manual's file opens in the system's viewer.
    /// </summary>
    public class FUserManuals : FormPlugin
    {
        public string target_module_form = string.Empty;
        private ListBox lstManuals;
        private SimpleButton btnOpen;

        public FUserManuals()
        {
            InitializeComponent();
        }

        private void FUserManuals_Load(object sender, EventArgs e)
        {
            Text = "Гарын авлага: " + target_module_form;
            DataSet dataSet = new DataSet();
            List<SqlParameter> list = new List<SqlParameter>();
            AddParam(list, new SqlParameter("@module_form", SqlDbType.NVarChar, 200)).Value = target_module_form;
            // The list is bound only when the fill succeeds; otherwise it stays empty.
            if (fillQuery12(dataSet, "SELECT manual_id, title, file_path FROM tUserManual WHERE module_form = @module_form ORDER BY title", "tTable", Conn, list, null, CommandType.Text))
            {
                // DisplayMember and ValueMember are set before DataSource, so the binding uses
                // them from the start.
                lstManuals.DisplayMember = "title";
                lstManuals.ValueMember = "file_path";
                lstManuals.DataSource = dataSet.Tables["tTable"];
            }
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            // With nothing selected, as with an empty list, the click does nothing.
            if (lstManuals.SelectedValue == null)
            {
                return;
            }
            try
            {
                // Any failure to start the file is shown through SetOrShowErrMsg with the
                // exception's message and is not rethrown.
                Process.Start(new ProcessStartInfo { FileName = lstManuals.SelectedValue.ToString() });
            }
            catch (Exception ex)
            {
                SetOrShowErrMsg("Гарын авлагыг нээхэд алдаа гарлаа: " + ex.Message);
            }
        }

        /// <summary>
        /// A double-click on the list and the Open button share one handler.
        /// </summary>
        private void InitializeComponent()
        {
            lstManuals = new ListBox();
            btnOpen = new SimpleButton();
            this.SuspendLayout();
            lstManuals.Dock = DockStyle.Fill;
            lstManuals.Name = "lstManuals";
            lstManuals.DoubleClick += new EventHandler(btnOpen_Click);
            btnOpen.Dock = DockStyle.Bottom;
            btnOpen.Name = "btnOpen";
            btnOpen.Text = "Нээх";
            btnOpen.Click += new EventHandler(btnOpen_Click);
            this.ClientSize = new Size(420, 300);
            this.Controls.Add(lstManuals);
            this.Controls.Add(btnOpen);
            this.Name = "FUserManuals";
            this.Load += new EventHandler(FUserManuals_Load);
            this.ResumeLayout(false);
        }
    }
}

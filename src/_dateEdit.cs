using System;
using System.Collections.Generic;
using System.Globalization;
using DevExpress.XtraEditors;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace PluginInterface
{
    /// <summary>
    /// Date editor that displays and edits dd-MM-yyyy through a regex mask.
    /// </summary>
    public class _dateEdit : DateEdit
    {
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit repositoryItemDateEdit1;

        public _dateEdit()
        {
            InitializeComponent();
            Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            Properties.DisplayFormat.FormatString = "dd-MM-yyyy";
            Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            Properties.EditFormat.FormatString = "dd-MM-yyyy";
            Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
            Properties.Mask.EditMask = getEditMask();

        }

        /// <summary>
        /// The whole pattern is optional, so an empty field also passes the mask.
        /// </summary>
        string getEditMask()
        {
            string day_pattern = "(0[1-9]|[1-9]|[12][0-9]|3[01])";
            return string.Format("^((({0})|({1})[-]{0})[-]{2}\\s*)?$", "(0[1-9]|1[012]|[1-9])", day_pattern, "((19|20)\\d\\d)");
        }

        public override object EditValue
        {
            // Rebuilds the value from its yyyy-MM-dd text plus the time, an order every culture
            // parses alike. Typed text is read day first, as the editor shows dates. Null reads as
            // now, and a failed parse returns the raw base value.
            get
            {
                try
                {
                    DateTime dt = DateTime.Now;
                    if (base.EditValue != null)
                    {
                        dt = Convert.ToDateTime(base.EditValue, CultureInfo.GetCultureInfo("en-GB"));
                    }
                    return Convert.ToDateTime(string.Format("{0:yyyy-MM-dd}", dt) + " " +
                        dt.Hour.ToString() + ":" + dt.Minute.ToString() + ":" + dt.Second.ToString() + "." + dt.Millisecond.ToString("000"));
                }
                catch
                {
                    return base.EditValue;
                }
            }
            set
            {
                base.EditValue = value;
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }
        /// <summary>
        /// A date is written as day-month-year; typed text that is no date yet is split as it
        /// stands. Parts split on '-' are read from the end as year, month and day, so month-year
        /// text also reads. The month is clamped to 1-12 and the day to the month's length, so
        /// 30-2-24 becomes 29 Feb 2024. An emptied field stays empty. A non-numeric part makes
        /// Convert.ToInt32 throw.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            string[] parts = string.Format("{0:d-M-yyyy}", base.EditValue).Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            int tahun = 1, bulan = 1, hari = 1;
            if (parts.Length > 0) tahun = Convert.ToInt32(parts[parts.Length - 1]);
            if (parts.Length > 1) bulan = Convert.ToInt32(parts[parts.Length - 2]);
            if (parts.Length > 2) hari = Convert.ToInt32(parts[parts.Length - 3]);

            if (tahun < 1000) tahun += 2000;
            if (bulan <= 0) bulan = 1;
            if (bulan > 12) bulan = 12;
            if (hari <= 0) hari = 1;
            if (hari > DateTime.DaysInMonth(tahun, bulan)) hari = DateTime.DaysInMonth(tahun, bulan);
            
            if (parts.Length > 0) base.EditValue = new DateTime(tahun, bulan, hari, base.DateTime.Hour, base.DateTime.Minute, base.DateTime.Second, base.DateTime.Millisecond);



            base.OnLeave(e);
        }


        /// <summary>
        /// Only a date falling on systemdate's day takes systemdate's time of day. Other dates keep
        /// their own time.
        /// </summary>
        public DateTime RevisedEditValue()
        {
            return RevisedEditValue(DateTime.Now);
        }
        public DateTime RevisedEditValue(DateTime systemdate)
        {
            DateTime dtReturn = Convert.ToDateTime(base.EditValue);
            if (string.Format("{0:dd-MM-yyyy}", dtReturn) == string.Format("{0:dd-MM-yyyy}", systemdate))
            {
                dtReturn = new DateTime(dtReturn.Year, dtReturn.Month, dtReturn.Day, systemdate.Hour, systemdate.Minute, systemdate.Second, systemdate.Millisecond);
            }
            return dtReturn;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.repositoryItemDateEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit1.VistaTimeProperties)).BeginInit();
            this.SuspendLayout();
            this.repositoryItemDateEdit1.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.repositoryItemDateEdit1.MinValue = new DateTime(2012, 9, 30, 0, 0, 0, 0);
            this.repositoryItemDateEdit1.Name = "repositoryItem1";
            this.repositoryItemDateEdit1.VistaTimeProperties.Buttons.AddRange(new EditorButton[] { new EditorButton() });
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit1.VistaTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}

/*
 * A centred 900×650 form filled by printControl1, which displays the document held by
 * printingSystem1.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraPrinting;

namespace PluginInterface
{
    /// <summary>
    /// The print preview: printControl1 shows the document of printingSystem1.
    /// </summary>
    public class Print : XtraForm
    {
        public string monTitle = string.Empty;
        public bool haveFooter;
        public PrintingSystem printingSystem1;
        public PrintControl printControl1;

        public Print()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            printingSystem1 = new PrintingSystem();
            printControl1 = new PrintControl();
            this.SuspendLayout();
            printControl1.Dock = DockStyle.Fill;
            printControl1.Name = "printControl1";
            printControl1.PrintingSystem = printingSystem1;
            this.ClientSize = new Size(900, 650);
            this.Controls.Add(printControl1);
            this.Name = "Print";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}

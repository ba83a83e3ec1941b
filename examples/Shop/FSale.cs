/*
 * Wires the library's editors to one product query, fills a grid with the same rows for printing
 * and Excel export, and offers buttons for a loading dialog, a password prompt and a company-name
 * lookup by registration number. The button editor, the lookup and the DataSet fill all use
 * ProductsQuery, so they list the same tProduct rows. On closing, a form that has a parameter list
 * stores the button editor's chosen id, followed by false, as its result list.
 */
using System;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using PluginInterface;

namespace Shop
{
    /// <summary>
    /// A small module as a module author writes one: the library's editors on the products, a
    /// grid to print and export, a loading dialog, the password prompt and a company lookup. Opened
    /// by a module call with parameters, it gives back the chosen product's id.
    /// </summary>
    public class FSale : FormPlugin
    {
        /// <summary>
        /// The column names selected here must match those named in the editors' column lists and
        /// the grid columns.
        /// </summary>
        private const string ProductsQuery = "SELECT id, IdStr, name, code, price FROM tProduct ORDER BY name";
        private readonly DataSet data = new DataSet();
        private _btnEdit productEdit;
        private DravonixGridLookUpEdit productLookup;
        private _dateEdit saleDate;
        private GridControl grid;
        private GridView gridView;
        private SimpleButton btnPrint, btnExcel, btnLoad, btnPassword, btnCompany;
        private TextBox txtRegno;
        private Label lblCompany;

        public FSale()
        {
            InitializeComponent();
        }

        private void FSale_Load(object sender, EventArgs e)
        {
            SetPermissionVars();
            // Print and Excel share the isPrintable flag, which is read only after
            // SetPermissionVars has run.
            btnPrint.Enabled = isPrintable;
            btnExcel.Enabled = isPrintable;

            productEdit._sSQL = ProductsQuery;
            productEdit._sViewValue = "name|150|Нэр;code|70|Код;price|90|Үнэ|N2";
            productLookup.DB_Query = ProductsQuery;
            productLookup.LoadDropDownList();
            productLookup.DropDown_Columns = "name|150|Нэр;code|70|Код";
            saleDate.EditValue = DateTime.Now;

            // The grid is bound only when the fill reports success; otherwise it stays empty.
            if (DBRes.Fill(data, ProductsQuery, "tProduct"))
            {
                grid.DataSource = data.Tables["tProduct"];
            }
        }

        private void FSale_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (paramList != null)
            {
                resultList = new object[] { productEdit._choosed_id, false };
            }
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            ShowPrint(grid, "Барааны жагсаалт");
        }

        private void btnExcel_Click(object sender, EventArgs e)
        {
            ToExcel("baraa.xlsx", grid);
        }

        private void btnLoad_Click(object sender, EventArgs e)
        {
            // Three steps of 600 ms each, about 1.8 s in all, report 1/3, 2/3 and 3/3 before the
            // success text is set.
            ShowLoading(() =>
            {
                for (int i = 1; i <= 3; i++)
                {
                    SetProcessMsg("Алхам " + i + "/3");
                    Thread.Sleep(600);
                }
                fLoadingForm.success_msg = "Ачаалж дууслаа";
            }, "Ачаалж байна");
        }

        private void btnPassword_Click(object sender, EventArgs e)
        {
            // The prompt is disposed once its dialog closes; only an OK answer shows the
            // confirmation.
            using (FPasswordPromt prompt = new FPasswordPromt { action_name = "Устгах" })
            {
                if (prompt.ShowDialog() == DialogResult.OK)
                {
                    MessageBox.Show("Зөвшөөрөгдлөө");
                }
            }
        }

        private void btnCompany_Click(object sender, EventArgs e)
        {
            lblCompany.Text = GetCompanyNameFromServer(txtRegno.Text.Trim());
        }

        /// <summary>
        /// Each label sits 3 pixels below the given top, so its text lines up with the 20-pixel
        /// editor beside it.
        /// </summary>
        private static Label Caption(string text, int top)
        {
            return new Label { Text = text, Location = new Point(12, top + 3), AutoSize = true };
        }

        private void InitializeComponent()
        {
            productEdit = new _btnEdit();
            productLookup = new DravonixGridLookUpEdit();
            saleDate = new _dateEdit();
            grid = new GridControl();
            gridView = new GridView();
            btnPrint = new SimpleButton();
            btnExcel = new SimpleButton();
            btnLoad = new SimpleButton();
            btnPassword = new SimpleButton();
            btnCompany = new SimpleButton();
            txtRegno = new TextBox();
            lblCompany = new Label();
            this.SuspendLayout();

            productEdit.Location = new Point(110, 12);
            productEdit.Size = new Size(300, 20);
            productEdit._moduleName = "FSale";
            productLookup.Location = new Point(110, 42);
            productLookup.Size = new Size(300, 22);
            productLookup.DisplayColumn = "name";
            productLookup.ValueColumn = "id";
            productLookup.ValueColumnType = typeof(int);
            productLookup.AdditionalFilterColumns = "code";
            productLookup.BrowseModuleName = "FSale";
            saleDate.Location = new Point(110, 74);
            saleDate.Size = new Size(140, 20);

            grid.MainView = gridView;
            gridView.GridControl = grid;
            gridView.Columns.AddRange(new GridColumn[]
            {
                new GridColumn { FieldName = "name", Caption = "Нэр", Visible = true, VisibleIndex = 0, Width = 200 },
                new GridColumn { FieldName = "code", Caption = "Код", Visible = true, VisibleIndex = 1, Width = 90 },
                new GridColumn { FieldName = "price", Caption = "Үнэ", Visible = true, VisibleIndex = 2, Width = 100 }
            });
            gridView.Columns[2].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            gridView.Columns[2].DisplayFormat.FormatString = "N2";
            grid.Location = new Point(12, 106);
            grid.Size = new Size(560, 200);

            btnPrint.Text = "Хэвлэх";
            btnPrint.Location = new Point(12, 316);
            btnPrint.Size = new Size(100, 26);
            btnPrint.Click += new EventHandler(btnPrint_Click);
            btnExcel.Text = "Excel";
            btnExcel.Location = new Point(118, 316);
            btnExcel.Size = new Size(100, 26);
            btnExcel.Click += new EventHandler(btnExcel_Click);
            btnLoad.Text = "Ачаалах";
            btnLoad.Location = new Point(224, 316);
            btnLoad.Size = new Size(100, 26);
            btnLoad.Click += new EventHandler(btnLoad_Click);
            btnPassword.Text = "Нууц үг";
            btnPassword.Location = new Point(330, 316);
            btnPassword.Size = new Size(100, 26);
            btnPassword.Click += new EventHandler(btnPassword_Click);

            txtRegno.Location = new Point(110, 354);
            txtRegno.Size = new Size(100, 20);
            txtRegno.Text = "5317878";
            btnCompany.Text = "Байгууллага";
            btnCompany.Location = new Point(216, 352);
            btnCompany.Size = new Size(110, 26);
            btnCompany.Click += new EventHandler(btnCompany_Click);
            lblCompany.Location = new Point(332, 357);
            lblCompany.AutoSize = true;

            this.ClientSize = new Size(584, 392);
            this.Controls.AddRange(new Control[]
            {
                Caption("Бараа:", 12), productEdit, Caption("Хайх:", 42), productLookup, Caption("Огноо:", 74), saleDate,
                grid, btnPrint, btnExcel, btnLoad, btnPassword, Caption("Регистр:", 354), txtRegno, btnCompany, lblCompany
            });
            this.Name = "FSale";
            this.Text = "Борлуулалт";
            this.ShowInTaskbar = true;
            this.Load += new EventHandler(FSale_Load);
            this.FormClosing += new FormClosingEventHandler(FSale_FormClosing);
            this.ResumeLayout(false);
        }
    }
}

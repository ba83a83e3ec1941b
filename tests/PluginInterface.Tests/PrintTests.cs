/*
 * Exercises FormPlugin.ShowPrint and ToExcel against a shown grid filtered to names containing
 * 'r', with a hidden id column and a price column formatted N2. Modal answers the windows these
 * calls open: a Print preview is captured and closed with OK, message boxes are recorded, and the
 * save dialog is answered by clicking its Save button. The tests then check the preview document's
 * paper, header, footer and cells, and the saved workbook read back with MiniExcel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using MiniExcelLibs;
using PluginInterface;
using Xunit;

public class PrintTests : IDisposable
{
    private readonly Form form = new Form();
    private readonly GridControl grid = new GridControl();

    public PrintTests()
    {
        GridView view = new GridView();
        grid.MainView = view;
        view.Columns.Add(new GridColumn { FieldName = "name", Caption = "Name", Visible = true, VisibleIndex = 0 });
        GridColumn price = new GridColumn { FieldName = "price", Caption = "Price", Visible = true, VisibleIndex = 1 };
        // N2 makes the preview show 2.5 as '2.50', while the Excel file keeps the number.
        price.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
        price.DisplayFormat.FormatString = "N2";
        view.Columns.Add(price);
        // The hidden id column appears in neither output, as the column asserts show.
        view.Columns.Add(new GridColumn { FieldName = "id", Caption = "Id", Visible = false });
        form.Controls.Add(grid);
        form.Show();
        DataTable table = BtnEditTests.Products();
        grid.DataSource = table;
        view.ActiveFilterString = "name like '%'+'r'+'%'";
    }

    public void Dispose()
    {
        form.Dispose();
    }

    [Fact]
    public void ShowPrintPutsTheTitleTheRowsAndThePrintedByFooterInThePreview()
    {
        // The login name ends the footer, after the print stamp.
        FormPlugin.UserLoginName = "bold";
        Document shown = null;
        using (Modal modal = new Modal(f =>
        {
            if (!(f is Print preview)) return DialogResult.None;
            // The document is captured inside the answer function, while the preview is still
            // open.
            shown = preview.printControl1.PrintingSystem.Document;
            return DialogResult.OK;
        }))
        {
            // Disposing Modal stops its timer once ShowPrint returns after the preview closed.
            FormPlugin.ShowPrint(grid, "Sales of the day");
        }

        // PrintForm still holds the last preview after it closed; the title is upper-cased in the
        // caption and the header.
        Assert.Equal("Хэвлэн харах: SALES OF THE DAY", FormPlugin.PrintForm.Text);
        Assert.Equal(PaperKind.A4Rotated, shown.PaperKind);
        Assert.Equal("SALES OF THE DAY", shown.Header.Single().Text);
        // 1169 is the long side of A4 in hundredths of an inch; ShowPrint takes 70 and 40 off it
        // for the header width.
        Assert.Equal(1169 - 70 - 40, shown.Header.Single().Rect.Width);
        Assert.StartsWith("Хэвлэсэн: ", shown.Footer.Single().Text);
        Assert.EndsWith("   bold", shown.Footer.Single().Text);
        Assert.Equal(new[] { "Name", "Price" }, shown.Columns);
        // A single row shows that the view's filtered rows, not the whole table, are printed.
        Assert.Equal(new[] { new[] { "Bread", "2.50" } }, shown.RowTexts);
    }

    [Fact]
    public void ShowPrintOfAReportShowsTheReportsDocument()
    {
        using (XtraReport report = new XtraReport())
        {
            Print preview = null;
            using (Modal modal = new Modal(f =>
            {
                preview = f as Print;
                return preview == null ? DialogResult.None : DialogResult.OK;
            }))
            {
                FormPlugin.ShowPrint(report);
            }
            // The preview uses the report's own PrintingSystem and is disposed once it closes.
            Assert.Same(report.PrintingSystem, preview.printControl1.PrintingSystem);
            Assert.NotNull(report.PrintingSystem.Document);
            Assert.True(preview.IsDisposed);
        }
    }

    [Fact]
    public void ShowPrintOfAControlThatCannotPrintReportsTheError()
    {
        using (Modal modal = new Modal())
        using (TextBox box = new TextBox())
        {
            // A TextBox can't be printed, so ShowPrint catches the failure and shows it in a
            // message box instead of throwing.
            FormPlugin.ShowPrint(box, "x", PaperKind.A4);
            Assert.StartsWith("Table-г excel рүү хөрвүүлэх үед алдаа гарлаа: ", modal.Messages.Single());
        }
    }

    /// <summary>
    /// Walks the dialog's controls depth-first and clicks the first button whose caption, with
    /// '&amp;' mnemonics removed, reads Save; OK makes Modal mark the dialog as handled, while None
    /// leaves it to be tried again on the next tick.
    /// </summary>
    private static DialogResult PressSave(Control dialog)
    {
        foreach (Control child in dialog.Controls)
        {
            if (child is Button button && button.Text.Replace("&", string.Empty) == "Save")
            {
                button.PerformClick();
                return DialogResult.OK;
            }
            if (PressSave(child) == DialogResult.OK) return DialogResult.OK;
        }
        return DialogResult.None;
    }

    [Fact]
    public void ToExcelSavesTheShownColumnsAndRowsWhereTheDialogSays()
    {
        string path = Path.Combine(Path.GetTempPath(), "PluginInterface.Tests.ToExcel.xlsx");
        File.Delete(path);
        // Message boxes get No, which declines the offer to open the new file.
        using (Modal modal = new Modal(PressSave, DialogResult.No))
        {
            FormPlugin.ToExcel(path, grid);
            Assert.Equal(new[] { "Таны үүсгэсэн мэдээний файлыг нээх үү?" }, modal.Messages);
        }
        // With the header row, each row becomes a dictionary keyed by column caption, so the
        // hidden id column is absent from the keys.
        List<IDictionary<string, object>> rows = MiniExcel.Query(path, useHeaderRow: true).Cast<IDictionary<string, object>>().ToList();
        File.Delete(path);
        Assert.Equal(new[] { "Name", "Price" }, rows.Single().Keys);
        Assert.Equal("Bread", rows[0]["Name"]);
        // Compared as double, so the check doesn't depend on the numeric type the reader returns.
        Assert.Equal(2.5, Convert.ToDouble(rows[0]["Price"]));
    }
}

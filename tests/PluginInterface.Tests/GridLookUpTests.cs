/*
 * Drives the grid look-up edit the way a user would: typing into its text editor filters the
 * drop-down grid, arrow keys with Enter or a click choose a row, and its buttons open, close and
 * browse. Input raises protected Control handlers through reflection or sends real keystrokes
 * through xdotool, then pumps the message loop so the edit's handlers run before the asserts. Each
 * test binds the edit on a shown form to the four Goods rows, and errors collects what the edit
 * reports through onError. GridFocusTests binds the same table to a plain grid to check row
 * focusing and hit testing.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using PluginInterface;
using Xunit;

internal static class Input
{
    /// <summary>
    /// Calls a protected On… method of Control by name, so a test can fire mouse, key or click
    /// events without a real window message; a misspelt name makes GetMethod return null and the
    /// Invoke throw.
    /// </summary>
    public static void Raise(Control control, string method, EventArgs e)
    {
        typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
    }

    public static void Press(Control control, Keys key)
    {
        // KeyDown is raised before KeyUp, as in a real key press; KeyPress is not raised, so no
        // character reaches the text.
        Raise(control, "OnKeyDown", new KeyEventArgs(key));
        Raise(control, "OnKeyUp", new KeyEventArgs(key));
    }

    /// <summary>Types the text through the X server, with the pointer over the control, as a user does.</summary>
    public static void TypeOnKeyboard(Control control, string text)
    {
        // The point (3,3) is just inside the control's top-left corner, turned into screen
        // coordinates for the pointer move.
        Point at = control.PointToScreen(new Point(3, 3));
        // WaitForExit only waits for xdotool to send the keys; the resulting messages still sit in
        // the queue, hence the sleep and the pump that follow.
        System.Diagnostics.Process.Start("xdotool", $"mousemove {at.X} {at.Y} type {text}").WaitForExit();
        System.Threading.Thread.Sleep(100);
        Pump();
    }

    public static void Pump()
    {
        // Several DoEvents passes let handlers that post further messages, such as a filter change
        // that opens the popup, run before the caller asserts.
        for (int i = 0; i < 5; i++) Application.DoEvents();
    }
}

public class GridLookUpTests : IDisposable
{
    private readonly Form form = new Form();
    /// <summary>
    /// ValueColumnType is int, so values chosen from the id column come back as ints, as the
    /// asserts expect.
    /// </summary>
    private readonly DravonixGridLookUpEdit edit = new DravonixGridLookUpEdit { DisplayColumn = "name", ValueColumn = "id", ValueColumnType = typeof(int) };
    private readonly System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();

    public GridLookUpTests()
    {
        form.Controls.Add(edit);
        // The form is shown so the edit has screen coordinates and can take focus; the popup later
        // appears among this form's OwnedForms.
        form.Show();
        // Each message the edit reports lands in errors, which tests read with Single or Last.
        edit.onError += errors.Add;
    }

    public void Dispose()
    {
        form.Dispose();
    }

    /// <summary>
    /// Four rows with ids 1 to 4: 'tea' matches two names and 'e' matches three, and IdStr, made
    /// and price offer value columns of string, DateTime and decimal type.
    /// </summary>
    internal static DataTable Goods()
    {
        DataTable table = new DataTable();
        table.Columns.Add("id", typeof(int));
        table.Columns.Add("IdStr", typeof(string));
        table.Columns.Add("name", typeof(string));
        table.Columns.Add("code", typeof(string));
        table.Columns.Add("made", typeof(DateTime));
        table.Columns.Add("price", typeof(decimal));
        table.Rows.Add(1, "1_1", "Green tea", "T-100", new DateTime(2026, 1, 5), 3.5m);
        table.Rows.Add(2, "1_2", "Black coffee", "C-200", new DateTime(2026, 2, 5), 7.25m);
        table.Rows.Add(3, "1_3", "Lemon tea", "T-300", new DateTime(2026, 3, 5), 4m);
        table.Rows.Add(4, "1_4", "Milk", "M-400", new DateTime(2026, 4, 5), 1.2m);
        return table;
    }

    private void Load(string additionalFilterColumns = "code")
    {
        // The source is set before the drop-down columns and the extra filter columns, which refer
        // to its column names.
        edit.SetDatasourceFromOutside(Goods());
        edit.DropDown_Columns = "name|150|Name;code|60|Code";
        edit.AdditionalFilterColumns = additionalFilterColumns;
    }

    private void Type(string text)
    {
        Input.Press(edit.TheTextEditor, Keys.A);
        edit.TheTextEditor.Text = text;
        Input.Pump();
    }

    private string[] ShownNames()
    {
        // Reads the name at each row handle from 0 to RowCount-1, so the result follows the filter
        // the view currently applies.
        return Enumerable.Range(0, edit.DropDown_view.RowCount).Select(h => (string)edit.DropDown_view.GetRowCellValue(h, "name")).ToArray();
    }

    [Fact]
    public void TypingFiltersTheRowsAndEnterChoosesTheFocusedOne()
    {
        Load();
        object chosen = null;
        edit.onValueChanged += v => chosen = v;

        // Focus comes first because xdotool types into the window that holds it.
        edit.TheTextEditor.Focus();
        // One letter already opens the popup, yet focus must stay in the text editor so the next
        // keys extend the text to 'tea'.
        Input.TypeOnKeyboard(edit.TheTextEditor, "t");
        Assert.Equal(DravonixGridLookUpEdit.eDropState.Dropped, edit.drop_state);
        Assert.True(edit.TheTextEditor.Focused);
        Input.TypeOnKeyboard(edit.TheTextEditor, "ea");
        Assert.Equal("tea", edit.TheTextEditor.Text);
        // Green tea and Lemon tea match by name; the code column adds nothing here, since T-100
        // and T-300 hold no 'tea'.
        Assert.Equal(new[] { "Green tea", "Lemon tea" }, ShownNames());

        // Down moves focus from the first shown row, Green tea, to Lemon tea, so Enter chooses id
        // 3.
        Input.Press(edit.TheTextEditor, Keys.Down);
        Input.Press(edit.TheTextEditor, Keys.Enter);

        Assert.Equal(DravonixGridLookUpEdit.eDropState.Closed, edit.drop_state);
        Assert.Equal(3, edit.ChosenValue);
        Assert.Equal(3, chosen);
        Assert.Equal("Lemon tea", edit.DisplayText);
        Assert.Equal("T-300", edit.GetColumnValue("code"));
        // After the choice the filter is lifted and all four rows are shown again.
        Assert.Equal(4, edit.DropDown_view.RowCount);
        Assert.Empty(errors);
    }

    [Fact]
    public void TheButtonsOpenAndCloseThePopupAndAClickOnARowChoosesIt()
    {
        Load();
        // The buttons sit in the one PanelControl inside the edit's first child; drop and close
        // are told apart by Name.
        SimpleButton[] buttons = edit.Controls[0].Controls.OfType<PanelControl>().Single().Controls.OfType<SimpleButton>().ToArray();
        SimpleButton drop = buttons.Single(b => b.Name == "m_DropDownButton"), close = buttons.Single(b => b.Name == "m_CloseButton");
        bool closed = false;
        edit.onCloseButton_Click += () => closed = true;

        drop.PerformClick();
        Assert.Equal(DravonixGridLookUpEdit.eDropState.Dropped, edit.drop_state);
        close.PerformClick();
        Assert.Equal(DravonixGridLookUpEdit.eDropState.Closed, edit.drop_state);
        Assert.True(closed);

        // A second edit on a form that is never shown checks the button panel width once its
        // browse button is hidden.
        using (Form notShown = new Form())
        using (DravonixGridLookUpEdit hidden = new DravonixGridLookUpEdit())
        {
            notShown.Controls.Add(hidden);
            hidden.IsShowBrowseButton = false;
            Assert.Equal(41, hidden.Controls[0].Controls.OfType<PanelControl>().Single().Width);
        }

        drop.PerformClick();
        Input.Pump();
        // Column 0 of row 2, which is Lemon tea now that the filter is cleared; MouseDown then
        // MouseClick at a point 3 pixels inside it follow the order of a real click.
        Rectangle cell = edit.DropDown_grid.GetCellDisplayRectangle(0, 2, false);
        Input.Raise(edit.DropDown_grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, cell.X + 3, cell.Y + 3, 0));
        Input.Raise(edit.DropDown_grid, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, cell.X + 3, cell.Y + 3, 0));
        Assert.Equal(DravonixGridLookUpEdit.eDropState.Closed, edit.drop_state);
        Assert.Equal(3, edit.ChosenValue);
        Assert.Equal("Lemon tea", edit.DisplayText);

        drop.PerformClick();
        // Here Enter goes to the grid itself rather than the text editor, with focus put on row 0
        // directly.
        edit.DropDown_view.FocusedRowHandle = 0;
        Input.Press(edit.DropDown_grid, Keys.Enter);
        Assert.Equal(DravonixGridLookUpEdit.eDropState.Closed, edit.drop_state);
        Assert.Equal(1, edit.ChosenValue);
    }

    [Fact]
    public void FilterTextIsTakenLiterallyAndMatchesTheAdditionalColumns()
    {
        Load();
        // 'c-2' matches only the code C-200, so code is searched, case is ignored and '-' is an
        // ordinary character.
        Type("c-2");
        Assert.Equal(new[] { "Black coffee" }, ShownNames());
        // An apostrophe and a percent sign would break or widen an unescaped filter expression;
        // matching nothing shows both are taken literally.
        Type("it's 100%");
        Assert.Empty(ShownNames());
        // Empty text lifts the filter.
        Type(string.Empty);
        Assert.Equal(4, edit.DropDown_view.RowCount);
    }

    [Fact]
    public void OnlyColumnsInBothTheGridAndTheTableFilter()
    {
        // IdStr is in the table but not among the drop-down columns and 'missing' is in neither,
        // so only code is searched; '1_2' finds nothing though Black coffee's IdStr holds it.
        Load("IdStr, code, missing");
        Type("1_2");
        Assert.Empty(ShownNames());
        Type("m-4");
        Assert.Equal(new[] { "Milk" }, ShownNames());
    }

    [Fact]
    public void ChosenValueShowsItsNameAndMissingPartsReportThroughOnError()
    {
        // With no source set yet, choosing a value reports the missing source through onError
        // instead of throwing.
        edit.ChosenValue = 2;
        Assert.Equal("No source is detected, pls set DB_Query property or use setDatasourceFromOutside method", errors.Single());

        Load();
        edit.ChosenValue = 2;
        Assert.Equal("Black coffee", edit.DisplayText);
        // Handle 1 is Black coffee, the second row of the unfiltered table; setting DisplayText
        // moves focus the same way, to handle 2.
        Assert.Equal(1, edit.DropDown_view.FocusedRowHandle);
        edit.DisplayText = "Lemon tea";
        Assert.Equal(2, edit.DropDown_view.FocusedRowHandle);

        // An unknown value column is reported and leaves DisplayText empty instead of keeping
        // Lemon tea.
        edit.ValueColumn = "nope";
        edit.ChosenValue = 1;
        Assert.Equal("nope column doesn't exist in source", errors.Last());
        Assert.Equal(string.Empty, edit.DisplayText);
    }

    [Fact]
    public void GetColumnValueLooksTheRowUpByValueColumnType()
    {
        Load();
        // Enter in the text editor chooses the focused row of the filtered view, so ChosenValue
        // comes from made, a DateTime.
        edit.ValueColumn = "made";
        edit.ValueColumnType = typeof(DateTime);
        Type("milk");
        Input.Press(edit.TheTextEditor, Keys.Enter);
        Assert.Equal(new DateTime(2026, 4, 5), edit.ChosenValue);
        Assert.Equal("Milk", edit.GetColumnValue("name"));

        edit.ValueColumn = "IdStr";
        edit.ValueColumnType = typeof(string);
        edit.ChosenValue = "1_3";
        Assert.Equal("Lemon tea", edit.GetColumnValue("name"));
        // A column absent from the source gives null, and errors.Single at the end shows this is
        // not reported.
        Assert.Null(edit.GetColumnValue("missing"));

        // With a type that doesn't fit the IdStr values the lookup returns null, still without an
        // error entry.
        edit.ValueColumnType = typeof(long);
        Assert.Null(edit.GetColumnValue("name"));

        System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        // Under de-DE the decimal separator is a comma, so the asserts show that 7.25 still finds
        // its row in this culture.
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            edit.ValueColumn = "price";
            edit.ValueColumnType = typeof(decimal);
            edit.ChosenValue = 7.25m;
            Assert.Equal("Black coffee", edit.DisplayText);
            Assert.Equal("Black coffee", edit.GetColumnValue("name"));
        }
        finally
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        }

        edit.ValueColumn = "IdStr";
        // Reading '1_3' as an int fails, and unlike the cases above this one is reported through
        // onError.
        edit.ValueColumnType = typeof(int);
        Assert.Null(edit.GetColumnValue("name"));
        Assert.StartsWith("exception occured while selecting data from drop down list for field name : ", errors.Single());
    }

    [Fact]
    public void TheBrowseButtonOpensItsModuleAndTakesTheRecordItGivesBack()
    {
        Load();
        edit.BrowseModuleName = "Goods";
        edit.ChosenValue = 1;
        // The browse button is the one captioned '...'.
        SimpleButton browse = edit.Controls[0].Controls.OfType<PanelControl>().Single().Controls.OfType<SimpleButton>().Single(b => b.Text == "...");
        // answer is read on each click, so reassigning it changes what the next click gets back.
        object[] answer = { 4, true };
        bool dbChanged = false;
        edit.onDBChanged += () => dbChanged = true;
        using (Host host = new Host((name, param) => answer))
        {
            browse.PerformClick();
            // The host receives the chosen row's IdStr, '1_1' for id 1, and the user id, not the
            // int value itself.
            Assert.Equal(new object[] { "1_1", FormPlugin.UserID }, host.Asked);
            Assert.True(dbChanged);
            Assert.Equal(4, edit.ChosenValue);
            Assert.Equal("Milk", edit.DisplayText);

            // A returned id with no matching row leaves the value at 4.
            answer = new object[] { 99 };
            browse.PerformClick();
            Assert.Equal(4, edit.ChosenValue);

            // A null answer makes the edit show a message box, which Modal records and closes, and
            // the value stays 4.
            answer = null;
            using (Modal modal = new Modal())
            {
                browse.PerformClick();
                Assert.Equal(new[] { "Первый параметр возвращаемый модулем Goods не может быть null." }, modal.Messages);
            }
            Assert.Equal(4, edit.ChosenValue);
        }
    }

    [Fact]
    public void ThePopupGripResizesItAndItsCloseButtonClosesIt()
    {
        Load();
        // Typing opens the popup, the form's only owned form.
        Type("e");
        Form popup = form.OwnedForms.Single();
        Panel grip = popup.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Panel>()).Single(p => p.Name == "GripPanel");
        Panel close = popup.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Panel>()).Single(p => p.Name == "CloseButton");
        Size before = popup.Size;

        // A press at (5,5) and a move to (45,35) drag the grip by 40 by 30, and the popup grows by
        // exactly that.
        Input.Raise(grip, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
        Input.Raise(grip, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 45, 35, 0));
        Assert.Equal(new Size(before.Width + 40, before.Height + 30), popup.Size);
        // A drag far past the start is held at PopupMinSize.
        Input.Raise(grip, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, -2000, -2000, 0));
        Assert.Equal(edit.PopupMinSize, popup.Size);
        // After MouseUp, moves with no button held no longer resize.
        Input.Raise(grip, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        Input.Raise(grip, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 300, 300, 0));
        Assert.Equal(edit.PopupMinSize, popup.Size);

        // Clicking the close panel ends the drop and disposes the popup form.
        Input.Raise(close, "OnClick", EventArgs.Empty);
        Assert.Equal(DravonixGridLookUpEdit.eDropState.Closed, edit.drop_state);
        Assert.True(popup.IsDisposed);
    }
}

public class GridFocusTests
{
    [Fact]
    public void SetFocusNewRowAndMouseCheckWorkOnTheGrid()
    {
        using (Form form = new Form())
        using (FormPlugin module = new FormPlugin())
        {
            GridControl grid = new GridControl { Dock = DockStyle.Fill };
            GridView view = new GridView();
            grid.MainView = view;
            view.Columns.Add(new GridColumn { FieldName = "name", Caption = "Name", Visible = true, VisibleIndex = 0 });
            form.Controls.Add(grid);
            form.Show();
            DataTable table = GridLookUpTests.Goods();
            grid.DataSource = table;
            // The filter keeps Green tea, Black coffee and Lemon tea, since Milk has no 'e', so
            // focusing by value must find its row among filtered rows.
            view.ActiveFilterString = "name like '%'+'e'+'%'";

            // Focusing by id 3 lands on Lemon tea; the second call finds its row by the string
            // IdStr, and neither leaves isLoading set.
            module.SetFocusNewRow_OnGrid(view, table, 3, "id");
            Assert.Equal("Lemon tea", view.GetFocusedDataRow()["name"]);
            module.SetFocusNewRow_OnGrid(view, table, "1_2", "IdStr", true);
            Assert.Equal("Black coffee", view.GetFocusedDataRow()["name"]);
            Assert.False(module.isLoading);

            // Row 1 of the filtered view is Black coffee; a point inside its cell hits a row,
            // while y=2, near the grid's top edge above the rows, does not.
            Rectangle cell = grid.GetCellDisplayRectangle(0, 1, false);
            Assert.True(_static._MouseCheck(new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0), view));
            Assert.False(_static._MouseCheck(new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, 2, 0), view));
        }
    }
}

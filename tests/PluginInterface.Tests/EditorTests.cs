/*
 * Tests PluginInterface's editor controls without a database. _btnEdit gets an in-memory product
 * table through SetWithoutLoad, _dateEdit handles dd-MM-yyyy text and clamping on leave, and
 * FPasswordPromt accepts the daily password only for a named action. Private subclasses reach the
 * protected OnKeyDown, OnKeyPress and OnLeave to imitate typing and losing focus. _btnEdit's child
 * buttons are found by their glyph text: "v" opens the list, "x" clears and "+" opens the
 * maintenance module.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using PluginInterface;
using Xunit;

public class BtnEditTests : IDisposable
{
    /// <summary>
    /// Type raises KeyDown before KeyPress, as a real key does. It returns KeyChar after the
    /// handlers ran, so a test sees whether the edit replaced the character.
    /// </summary>
    private sealed class KeyedEdit : _btnEdit
    {
        public char Type(Keys key, char typed)
        {
            OnKeyDown(new KeyEventArgs(key));
            KeyPressEventArgs e = new KeyPressEventArgs(typed);
            OnKeyPress(e);
            return e.KeyChar;
        }
    }

    private readonly Form form = new Form();
    private readonly KeyedEdit edit = new KeyedEdit { Width = 200 };
    /// <summary>
    /// A sentinel value: it stays { "not raised" } only while _valuechanged has not fired since the
    /// last reset.
    /// </summary>
    private object[] changed = { "not raised" };

    public BtnEditTests()
    {
        form.Controls.Add(edit);
        form.Show();
        edit._valuechanged += param => changed = param;
        edit.SetWithoutLoad(Products(), "select id, name, price from tProduct");
        // Each column is name|width|header with an optional format. The widths add up to the
        // PopupWidth asserted later, 150 + 80 = 230.
        edit._sViewValue = "name|150|Name;price|80|Price|N1";
    }

    public void Dispose()
    {
        form.Dispose();
    }

    internal static DataTable Products()
    {
        DataTable table = new DataTable();
        table.Columns.Add("id", typeof(int));
        table.Columns.Add("name", typeof(string));
        table.Columns.Add("price", typeof(decimal));
        table.Rows.Add(1, "Bread", 2.5m);
        table.Rows.Add(2, "Milk", 1.2m);
        table.Rows.Add(3, "Tea", 4m);
        return table;
    }

    private Button EditorButton(string glyph)
    {
        return edit.Controls.OfType<Button>().Single(b => b.Text == glyph);
    }

    [Fact]
    public void ChoosingShowsTheNameAndPickingFromTheListChangesTheChoice()
    {
        Assert.Equal("name", edit.Properties.DisplayMember);
        Assert.Equal(230, edit.Properties.PopupWidth);

        edit._choosed_id = 2;
        Assert.Equal("Milk", edit.Text);
        Assert.Equal("Milk", edit.ToolTip);
        // The handler gets the chosen row's values in column order: id, name, price.
        Assert.Equal(new object[] { 2, "Milk", 1.2m }, changed);
        Assert.Equal(1.2m, edit._GetColumnValue("price"));

        EditorButton("v").PerformClick();
        ListView list = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<ListView>()).Single();
        Assert.Equal(new[] { "Name", "Price" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
        // The N1 format in _sViewValue gives the price one decimal place. The current choice, id
        // 2, starts out selected in the list.
        Assert.Equal("1.2", list.Items[1].SubItems[1].Text);
        Assert.True(list.Items[1].Selected);
        list.Items[2].Selected = true;
        // OnItemActivate is protected, so it is invoked through reflection to activate the
        // selected item, as Enter or a double click would.
        typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });

        Assert.Equal(3, edit._choosed_id);
        Assert.Equal("Tea", edit.Text);
        Assert.Equal("Tea", changed[1]);

        // Clearing sets the id to -1 and passes null to the handlers, unlike an unknown id, which
        // passes empty values.
        EditorButton("x").PerformClick();
        Assert.Equal(-1, edit._choosed_id);
        Assert.Null(changed);
        Assert.Equal(string.Empty, edit.Text);
    }

    [Fact]
    public void AnUnknownIdIsDroppedAndHandlersGetEmptyValues()
    {
        edit._choosed_id = 9;
        Assert.Equal(-1, edit._choosed_id);
        // An unknown id falls back to -1, and the handlers get an array of three nulls, one per
        // column.
        Assert.Equal(new object[3], changed);
        Assert.Null(edit._GetColumnValue("name"));
    }

    [Fact]
    public void ReadOnlyOrDisabledButtonsDoNothing()
    {
        edit._choosed_id = 1;
        edit.Properties.ReadOnly = true;
        // In ReadOnly mode the "x" and "v" buttons do nothing. Disabling the whole edit disables
        // every one of its buttons.
        EditorButton("x").PerformClick();
        Assert.Equal(1, edit._choosed_id);
        EditorButton("v").PerformClick();
        Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Controls.OfType<ListView>().Any());

        edit.Properties.ReadOnly = false;
        edit.Enabled = false;
        Assert.All(edit.Properties.Buttons, b => Assert.False(b.Enabled));
    }

    [Fact]
    public void PlusOpensTheMaintenanceModuleAndTakesTheIdItGivesBack()
    {
        edit._moduleName = "Products";
        edit._user_id = 4;
        edit._choosed_id = 1;
        object[] answer = { 3, false };
        using (Host host = new Host((name, param) => answer))
        {
            EditorButton("+").PerformClick();
            // The maintenance module is asked with {current id, user id}. An answer {3, false}
            // chooses id 3, {-1} keeps the choice, and a null answer shows a message naming the
            // module after a newline.
            Assert.Equal(new object[] { 1, 4 }, host.Asked);
            Assert.Equal(3, edit._choosed_id);

            answer = new object[] { -1 };
            EditorButton("+").PerformClick();
            Assert.Equal(3, edit._choosed_id);

            answer = null;
            using (Modal modal = new Modal())
            {
                EditorButton("+").PerformClick();
                Assert.Equal(new[] { "Tidak bisa mengambil type maintenance:\nProducts" }, modal.Messages);
            }
            Assert.Equal(3, edit._choosed_id);
        }
    }

    [Fact]
    public void BarcodeModeTakesTheDigitKeyOverTheTypedCharacter()
    {
        // Outside barcode mode the typed character is kept. In barcode mode a digit key's own
        // digit replaces whatever character it typed, while letters pass unchanged.
        Assert.Equal('!', edit.Type(Keys.D1 | Keys.Shift, '!'));
        edit.IsForBarcode = true;
        Assert.Equal('1', edit.Type(Keys.D1, '!'));
        Assert.Equal('a', edit.Type(Keys.A, 'a'));
    }

    [Fact]
    public void SetWithoutLoadKeepsTheChoiceOnlyWhenItsRowIsThere()
    {
        edit._choosed_id = 2;
        // Reset so the test can tell whether SetWithoutLoad raises _valuechanged; the final
        // assertion shows it does not, even when the choice is dropped.
        changed = new object[] { "not raised" };
        edit.SetWithoutLoad(Products(), "select 1");
        Assert.Equal(2, edit._choosed_id);
        Assert.Equal("Milk", edit.Text);

        DataTable fewer = Products();
        fewer.Rows.RemoveAt(1);
        // Removing index 1 drops Milk, id 2, so the choice falls back to -1 and the text clears.
        // _sSQL still takes the new query text.
        edit.SetWithoutLoad(fewer, "select 1");
        Assert.Equal(-1, edit._choosed_id);
        Assert.Equal(string.Empty, edit.Text);
        Assert.Equal(new object[] { "not raised" }, changed);
        Assert.Equal("select 1", edit._sSQL);
    }
}

public class DateEditTests
{
    private sealed class LeavingDateEdit : _dateEdit
    {
        public void Leave()
        {
            OnLeave(EventArgs.Empty);
        }
    }

    [Fact]
    public void ShowsAndTakesDayMonthYearAndNormalisesOnLeave()
    {
        using (LeavingDateEdit date = new LeavingDateEdit())
        {
            date.EditValue = new DateTime(2026, 12, 14, 10, 20, 30);
            // The display format is dd-MM-yyyy. Leaving with unchanged text keeps the time part of
            // EditValue.
            Assert.Equal("14-12-2026", date.Text);
            date.Leave();
            Assert.Equal(new DateTime(2026, 12, 14, 10, 20, 30), date.EditValue);

            date.Text = "05-01-2027";
            // Text typed in the control gives a date with no time part.
            Assert.Equal(new DateTime(2027, 1, 5), date.EditValue);
            date.Leave();
            Assert.Equal("05-01-2027", date.Text);

            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Even under en-US, "5-1-2027" reads day first. The culture is per thread, so finally
            // restores it for later tests on this thread.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try
            {
                date.Text = "5-1-2027";
                Assert.Equal(new DateTime(2027, 1, 5), date.EditValue);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            date.Leave();
            // Leaving pads one-digit day and month to two digits.
            Assert.Equal("05-01-2027", date.Text);

            date.Text = string.Empty;
            date.Leave();
            Assert.Equal(string.Empty, date.Text);

            // The edit mask accepts both one- and two-digit day and month.
            Assert.Matches(date.Properties.Mask.EditMask, "14-12-1999");
            Assert.Matches(date.Properties.Mask.EditMask, "5-1-2027");
        }
    }

    [Theory]
    [InlineData("30-2-24", 2024, 2, 29)]
    [InlineData("40-13-2023", 2023, 12, 31)]
    [InlineData("0-0-2023", 2023, 1, 1)]
    public void LeavingClampsTypedDayMonthYear(string typed, int year, int month, int day)
    {
        using (LeavingDateEdit date = new LeavingDateEdit())
        {
            date.Text = typed;
            date.Leave();
            Assert.Equal(new DateTime(year, month, day), date.EditValue);
        }
    }

    [Fact]
    public void RevisedEditValueTakesTheSystemTimeOnlyOnTheSystemDay()
    {
        using (_dateEdit date = new _dateEdit())
        {
            date.EditValue = new DateTime(2026, 12, 14, 8, 0, 0);
            // On the same day as the given system time, that time replaces the edit's 08:00:00. On
            // any other day EditValue comes back unchanged.
            Assert.Equal(new DateTime(2026, 12, 14, 15, 45, 10), date.RevisedEditValue(new DateTime(2026, 12, 14, 15, 45, 10)));
            Assert.Equal(new DateTime(2026, 12, 14, 8, 0, 0), date.RevisedEditValue(new DateTime(2026, 12, 15, 15, 45, 10)));
        }
    }
}

public class PasswordPromptTests
{
    private static DialogResult Answer(FPasswordPromt prompt, string password)
    {
        prompt.Controls.OfType<TextBox>().Single().Text = password;
        // Types the password and clicks the panel's button with TabIndex 1. A refused password
        // leaves DialogResult at None.
        prompt.Controls.OfType<Panel>().Single().Controls.OfType<SimpleButton>().Single(b => b.TabIndex == 1).PerformClick();
        return prompt.DialogResult;
    }

    [Fact]
    public void TheDailyPasswordOpensAnActionAndAWrongOneIsRefused()
    {
        using (FPasswordPromt prompt = new FPasswordPromt { action_name = "Delete" })
        using (Modal modal = new Modal())
        {
            prompt.Show();
            Assert.Equal(DialogResult.None, Answer(prompt, "0000"));
            // A wrong password shows exactly one message and keeps the prompt open.
            Assert.Single(modal.Messages);
            Assert.Equal(DialogResult.OK, Answer(prompt, FormPlugin.GetDailyPwd(DateTime.Now)));
        }
    }

    [Fact]
    public void WithoutAnActionNoTypedPasswordPasses()
    {
        using (FPasswordPromt prompt = new FPasswordPromt())
        using (Modal modal = new Modal())
        {
            prompt.Show();
            Assert.Equal(DialogResult.None, Answer(prompt, FormPlugin.GetDailyPwd(DateTime.Now)));
            Assert.Equal(DialogResult.None, Answer(prompt, string.Empty));
            // Without action_name, even the daily password is refused. Each refused attempt shows
            // one message, two in all.
            Assert.Equal(2, modal.Messages.Count);
        }
    }
}

/*
 * Tests FormPlugin's data access, permission, trigger, store and manual code, and two lookup
 * controls, against the database from SqlServerFixture. All three classes are in the "database"
 * collection, so they run one after another on the shared static connection. A test that adds rows
 * either rolls back its transaction or deletes the rows, so the product count of three that
 * several tests assert stays true. Static settings changed here (UserID, DefaultSettings.is_OF_DB,
 * DBRes.conn) are restored in finally blocks where other tests depend on them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PluginInterface;
using Xunit;

namespace Shop
{
    /// <summary>
    /// A minimal module with a fixed Name. PressF1 calls the protected ProcessCmdKey with an empty
    /// Message and Keys.F1, so a test can trigger F1 handling without a real key press; the result
    /// says whether the key was handled.
    /// </summary>
    public class FSale : FormPlugin
    {
        public FSale()
        {
            Name = "FSale";
        }

        public bool PressF1()
        {
            Message message = new Message();
            return ProcessCmdKey(ref message, Keys.F1);
        }
    }
}

[Collection("database")]
public class FillTests
{
    private readonly SqlServerFixture db;

    public FillTests(SqlServerFixture db)
    {
        this.db = db;
    }

    [Fact]
    public void FillAndFillQuery12ReadRowsWithParametersAndClearThem()
    {
        DataSet ds = new DataSet();
        // AddParam returns the parameter, so its Value can be set inline. Fill is expected to use
        // DBRes.Params and then empty the list, as the next assertion checks.
        FormPlugin.DBRes.AddParam(new SqlParameter("@min", SqlDbType.Int)).Value = 2;
        Assert.True(FormPlugin.DBRes.Fill(ds, "SELECT id, name, price, weight, added FROM dbo.tProduct WHERE id >= @min ORDER BY id", "tTable"));
        Assert.Empty(FormPlugin.DBRes.Params);
        DataTable table = ds.Tables["tTable"];
        // Checks that columns arrive with their CLR types (int, string, decimal, double, DateTime)
        // rather than as text.
        Assert.Equal(new[] { typeof(int), typeof(string), typeof(decimal), typeof(double), typeof(DateTime) }, table.Columns.Cast<DataColumn>().Select(c => c.DataType));
        Assert.Equal(new object[] { 2, "Black coffee", 7.25m, 0.5, new DateTime(2026, 2, 5, 11, 30, 0) }, table.Rows[0].ItemArray);
        // The second row has no value in added, so it comes back as DBNull.Value, not null.
        Assert.Equal(DBNull.Value, table.Rows[1]["added"]);

        List<SqlParameter> list = new List<SqlParameter>();
        // The static AddParam overload adds to a list the caller owns. fillQuery12 clears that
        // list as well.
        FormPlugin.AddParam(list, new SqlParameter("@name", SqlDbType.NVarChar, 100)).Value = "Milk";
        Assert.True(FormPlugin.fillQuery12(ds, "SELECT TOP 1 id FROM tProduct WHERE name = @name", "tTable", list));
        Assert.Empty(list);
        Assert.Equal(3, ds.Tables["tTable"].Rows.Cast<DataRow>().Single()[0]);
    }

    [Fact]
    public void FillInsideATransactionSeesItsOwnChangesUntilRollback()
    {
        SqlConnection conn = FormPlugin.DBRes.conn;
        SqlTransaction tran = FormPlugin.StartTransactionWithConnCheck(conn);
        Assert.NotNull(tran);
        new SqlCommand("INSERT INTO tProduct (id, IdStr, name, price) VALUES (40, '1_40', 'Honey', 9)", conn, tran).ExecuteNonQuery();
        DataSet ds = new DataSet();
        // Only this transaction's own command can see the uncommitted row 40. Connection and
        // transaction are passed together because a command on a connection with an open
        // transaction must carry it.
        Assert.True(FormPlugin.DBRes.Fill(ds, "SELECT name FROM tProduct WHERE id = 40", "tTable", CommandType.Text, false, conn, tran));
        Assert.Equal("Honey", ds.Tables["tTable"].Rows.Cast<DataRow>().Single()[0]);
        Assert.True(FormPlugin.fillQuery12(ds, "SELECT COUNT(*) FROM tProduct", "tCount", conn, null, tran, CommandType.Text));
        // Three seeded products plus row 40 give 4. After the rollback, the fixture's separate
        // connection counts 3 again.
        Assert.Equal(4, ds.Tables["tCount"].Rows[0][0]);
        tran.Rollback();
        Assert.Equal(3, db.Scalar("SELECT COUNT(*) FROM tProduct"));
    }

    [Fact]
    public void AFailingFillReportsTheQueryRollsBackAndClearsTheParameters()
    {
        SqlConnection conn = FormPlugin.DBRes.conn;
        SqlTransaction tran = FormPlugin.StartTransactionWithConnCheck(conn);
        new SqlCommand("INSERT INTO tProduct (id, IdStr, name, price) VALUES (41, '1_41', 'Salt', 1)", conn, tran).ExecuteNonQuery();
        using (Reports reports = new Reports())
        {
            FormPlugin.DBRes.AddParam(new SqlParameter("@id", 1));
            // Fill is expected to return false rather than throw. The test never calls
            // tran.Rollback, so the count of 3 afterwards shows that the failing Fill rolled back
            // the transaction passed to it.
            Assert.False(FormPlugin.DBRes.Fill(new DataSet(), "SELECT * FROM tMissing WHERE id = @id", "tTable", CommandType.Text, false, conn, tran));
            // The report text is the query followed directly by the error message, with no
            // separator between them.
            Assert.StartsWith("SELECT * FROM tMissing WHERE id = @idSQLite Error 1: 'no such table: tMissing'.", reports.Text);
        }
        Assert.Empty(FormPlugin.DBRes.Params);
        Assert.Equal(3, db.Scalar("SELECT COUNT(*) FROM tProduct"));
    }

    [Fact]
    public void AFailingFillQuery12GoesToTheGatedServerLogAndShowsNothing()
    {
        List<SqlParameter> list = new List<SqlParameter> { new SqlParameter("@id", 1) };
        using (Reports reports = new Reports())
        {
            // The misspelled keyword forces a syntax error. Unlike Fill, fillQuery12 is expected
            // to report nothing here, yet it still returns false and clears the list.
            Assert.False(FormPlugin.fillQuery12(new DataSet(), "SELEC id FROM tProduct WHERE id = @id", "tTable", list));
            Assert.Equal(string.Empty, reports.Text);
        }
        Assert.Empty(list);
    }

    [Fact]
    public void ConnectionChecksAndConnectToInnerDb()
    {
        // object_result holds an already opened SqlConnection, which the caller owns and disposes.
        FormPlugin.Common_Output inner = FormPlugin.ConnectToInnerDB(db.ConnectionString, "Sale");
        Assert.True(inner.is_succeeded);
        using (SqlConnection connection = (SqlConnection)inner.object_result)
        {
            Assert.Equal(ConnectionState.Open, connection.State);
        }

        using (Reports reports = new Reports())
        {
            // Port 1 with a two-second timeout makes the connection fail quickly. The expected msg
            // starts with the name passed in and a colon, "Sale:".
            inner = FormPlugin.ConnectToInnerDB("Data Source=127.0.0.1,1;Connect Timeout=2;Encrypt=False", "Sale");
            Assert.False(inner.is_succeeded);
            Assert.Equal("Sale:Интернэт холболт эвдэрсэн, Өгөгдлийн сантай холболт хийхэд алдаа гарлаа.", inner.msg);

            // The connection check asks a hidden address, which its stand-in leaves empty, so a
            // closed connection is not reopened.
            Assert.Null(FormPlugin.StartTransactionWithConnCheck(new SqlConnection(db.ConnectionString)));
            Assert.Equal("Интернэй холболт эвдэрсэн байна.", reports.Text);
        }
    }
}

[Collection("database")]
public class StoreTests
{
    private readonly SqlServerFixture db;

    public StoreTests(SqlServerFixture db)
    {
        this.db = db;
    }

    [Fact]
    public void SetPermissionVarsReadsTheModulesFlagsAndKeepsThemWithoutARow()
    {
        // Both reads run on the same module, so the second call has to overwrite every flag set by
        // the first. The arrays list the flags in the order isEditable, isDeletable, isPrintable,
        // isBatlah, is_can_see_cost, is_only_can_insert, is_can_repair_others.
        using (Shop.FSale module = new Shop.FSale())
        {
            FormPlugin.UserID = 8;
            module.SetPermissionVars();
            Assert.Equal(new[] { false, false, false, false, true, false, true },
                new[] { module.isEditable, module.isDeletable, module.isPrintable, module.isBatlah, module.is_can_see_cost, module.is_only_can_insert, module.is_can_repair_others });

            FormPlugin.UserID = 7;
            module.SetPermissionVars();
            Assert.Equal(new[] { true, false, true, true, false, true, true },
                new[] { module.isEditable, module.isDeletable, module.isPrintable, module.isBatlah, module.is_can_see_cost, module.is_only_can_insert, module.is_can_repair_others });
        }
    }

    [Fact]
    public void TriggersSwitchAndStoresAreChecked()
    {
        // Success is an empty string. Failure is a string starting "ERR в", as the
        // closed-connection test shows.
        Assert.Equal(string.Empty, FormPlugin.DisableTriggers());
        Assert.Equal(0, Convert.ToInt32(db.Scalar("SELECT is_enabled FROM tTriggerState")));
        // EnableTriggers is expected to store is_OF_DB along with the enabled state, so 1 + 1
        // gives the 2 asserted below. The static setting is reset in finally so other tests see
        // false.
        FormPlugin.DefaultSettings.is_OF_DB = true;
        try
        {
            Assert.Equal(string.Empty, FormPlugin.EnableTriggers());
        }
        finally
        {
            FormPlugin.DefaultSettings.is_OF_DB = false;
        }
        Assert.Equal(2, Convert.ToInt32(db.Scalar("SELECT is_enabled + is_of_db FROM tTriggerState")));

        // With the seeded data the check is false. Moving the row with design_id 0 to 9 makes it
        // true, and the second update puts the data back for other tests.
        Assert.False(FormPlugin.Check_IsAll_Delguur());
        using (SqlConnection connection = db.Open())
        {
            new SqlCommand("UPDATE tWarehouseDesign SET design_id = 9 WHERE design_id = 0", connection).ExecuteNonQuery();
            Assert.True(FormPlugin.Check_IsAll_Delguur());
            new SqlCommand("UPDATE tWarehouseDesign SET design_id = 0 WHERE design_id = 9", connection).ExecuteNonQuery();
        }
    }

    [Fact]
    public void TriggersReportAnErrorOnAClosedConnection()
    {
        SqlConnection open = FormPlugin.DBRes.conn;
        // An unopened connection makes both trigger methods fail. They are expected to return
        // their error text instead of throwing, and finally restores the open connection that
        // every other test needs.
        FormPlugin.DBRes.conn = new SqlConnection(db.ConnectionString);
        try
        {
            Assert.StartsWith("ERR в DisableTriggers:", FormPlugin.DisableTriggers());
            Assert.StartsWith("ERR в EnableTriggers:", FormPlugin.EnableTriggers());
        }
        finally
        {
            FormPlugin.DBRes.conn = open;
        }
    }

    [Fact]
    public void F1OpensTheModulesManualsAndTheChosenOne()
    {
        string marker = Path.Combine(Path.GetTempPath(), "plugininterface-manual.opened");
        File.Delete(marker);
        // Only this script writes the marker, so the marker appearing proves the chosen manual was
        // opened through it.
        File.WriteAllText("/tmp/plugininterface-manual.sh", "#!/bin/sh\necho opened > " + marker + "\n");
        // Marking the script executable must finish before F1 is pressed, hence WaitForExit.
        System.Diagnostics.Process.Start("chmod", "+x /tmp/plugininterface-manual.sh").WaitForExit();
        string[] titles = null;
        using (Shop.FSale module = new Shop.FSale { Conn = FormPlugin.DBRes.conn })
        using (Modal modal = new Modal(f =>
        {
            // The callback sees each dialog the module shows. Only FUserManuals is answered; any
            // other dialog gets DialogResult.None.
            if (!(f is FUserManuals manuals)) return DialogResult.None;
            ListBox list = manuals.Controls.OfType<ListBox>().Single();
            // Titles are captured before choosing. Index 1 in the list is "Selling", the manual
            // whose opening the marker check confirms.
            titles = list.Items.Cast<DataRowView>().Select(r => (string)r["title"]).ToArray();
            list.SelectedIndex = 1;
            manuals.Controls.OfType<DevExpress.XtraEditors.SimpleButton>().Single().PerformClick();
            return DialogResult.OK;
        }))
        {
            Assert.True(module.PressF1());
        }
        Assert.Equal(new[] { "Returns", "Selling" }, titles);
        // The script runs in its own process, so the test polls for up to 50 × 100 ms, five
        // seconds, before asserting.
        for (int i = 0; i < 50 && !File.Exists(marker); i++) System.Threading.Thread.Sleep(100);
        Assert.True(File.Exists(marker));
    }
}

[Collection("database")]
public class LookupLoadingTests
{
    private readonly SqlServerFixture db;

    public LookupLoadingTests(SqlServerFixture db)
    {
        this.db = db;
    }

    [Fact]
    public void BtnEditLoadsItsQueryAndReloadsWhenTheModuleChangedTheData()
    {
        using (Form form = new Form())
        using (_btnEdit edit = new _btnEdit())
        {
            form.Controls.Add(edit);
            // Showing the form gives the control a handle before its query and columns are set.
            // Setting _sSQL and then _sViewValue loads the rows, and choosing id 2 shows its name.
            form.Show();
            edit._sSQL = "SELECT id, name, price FROM tProduct";
            edit._sViewValue = "name|150|Name;price|60|Price";
            edit._choosed_id = 2;
            Assert.Equal("Black coffee", edit.Text);

            using (SqlConnection connection = db.Open())
            using (new Host((name, param) =>
            {
                new SqlCommand("INSERT INTO tProduct (id, IdStr, name, price) VALUES (50, '1_50', 'Rice', 3)", connection).ExecuteNonQuery();
                return new object[] { 50, true };
            }))
            {
                edit._moduleName = "Products";
                bool reloaded = false;
                edit._dbchange += () => reloaded = true;
                edit.Controls.OfType<Button>().Single(b => b.Text == "+").PerformClick();
                // The row is deleted right after the click, so "Rice" can only have come from the
                // reload done during the click.
                new SqlCommand("DELETE FROM tProduct WHERE id = 50", connection).ExecuteNonQuery();
                Assert.True(reloaded);
                Assert.Equal(50, edit._choosed_id);
                Assert.Equal("Rice", edit.Text);
            }

            using (Reports reports = new Reports())
            {
                edit._sSQL = "SELECT id, name FROM tNothing";
                edit._sViewValue = "name|150|Name";
                // The failing query is reported as the query text followed directly by the error.
                Assert.StartsWith("SELECT id, name FROM tNothingSQLite Error 1", reports.Text);
            }
            // PopupWidth still follows the new _sViewValue after the failed load: its single
            // column is 150 wide, while the earlier two-column view gave 150 + 60.
            Assert.Equal(150, edit.Properties.PopupWidth);
        }
    }

    [Fact]
    public void GridLookUpLoadsItsQueryAndReportsAFailingOne()
    {
        using (Form form = new Form())
        using (DravonixGridLookUpEdit edit = new DravonixGridLookUpEdit { DisplayColumn = "name", ValueColumn = "id" })
        {
            form.Controls.Add(edit);
            form.Show();
            List<string> errors = new List<string>();
            edit.onError += errors.Add;
            // Without DB_Query, loading is refused with a message through onError and returns
            // false.
            Assert.False(edit.LoadDropDownList());
            Assert.Equal("please set DB_Query property", errors.Single());

            edit.DB_Query = "SELECT id, name FROM tProduct ORDER BY name";
            edit.DropDown_Columns = "name|150|Name";
            Assert.True(edit.LoadDropDownList());
            // ChosenValue is matched against the ValueColumn id, and DisplayText shows the row's
            // name column: id 3 is Milk.
            edit.ChosenValue = 3;
            Assert.Equal("Milk", edit.DisplayText);
            Input.Press(edit.TheTextEditor, Keys.A);
            edit.TheTextEditor.Text = "co";
            // The filter result is checked only after Input.Pump. Of the product names, only one
            // contains "co".
            Input.Pump();
            Assert.Equal("Black coffee", edit.DropDown_view.GetRowCellValue(0, "name"));
            Assert.Equal(1, edit.DropDown_view.RowCount);

            edit.DB_Query = "SELECT id, name FROM tNothing";
            Assert.False(edit.LoadDropDownList());
            Assert.StartsWith("exception occured while loading data to drop down list : SQLite Error 1: 'no such table: tNothing'.", errors.Last());
            // The error ends with a cut of the query. "SELECT id, name FROM" is the first 20
            // characters of the 29-character query.
            Assert.EndsWith(" query string begins here :\nSELECT id, name FROM", errors.Last());
        }
    }
}

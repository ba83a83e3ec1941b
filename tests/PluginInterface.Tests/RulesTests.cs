/*
 * Covers FormPlugin's static helpers: the activation gate and the jobs behind it, validators for
 * register numbers, EAN codes and numbers, escaping for DataTable filters, null helpers, time
 * merging, font conversion and number spelling, resource switching and the settings file. Several
 * tests change static state on FormPlugin, such as activation, disk id, warehouse id, resources or
 * district code, and restore it in finally, because other tests read the same statics and run one
 * at a time.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PluginInterface;
using Xunit;

public class LicenceTests
{
    [Fact]
    public void WithoutAValidActivationTheGatedJobsRefuse()
    {
        Assert.False(FormPlugin.IsProgramOpenedByValidAction());
        // With an activation value that isn't valid the gate stays closed, and each gated call
        // fails without throwing.
        FormPlugin.activation_end_date_encoded = "bm90IGEga2V5";
        try
        {
            Assert.False(FormPlugin.IsProgramOpenedByValidAction());
            FormPlugin.Common_Output inner = FormPlugin.ConnectToInnerDB("Caller");
            Assert.False(inner.is_succeeded);
            Assert.Equal("Функц ажиллуулах эрх байхгүй.", inner.msg);
            Assert.False(FormPlugin.GetDravonixSuulgatsToken().is_succeeded);
            // Refused calls leave the token and upload password as the text 'null', not a null
            // reference.
            Assert.Equal("null", FormPlugin.dravonix_token);
            Assert.Null(FormPlugin.http_Client);
            Assert.Equal("null", FormPlugin.DefaultSettings.FileArchive_Upload_Password);
        }
        finally
        {
            FormPlugin.activation_end_date_encoded = string.Empty;
        }
    }

    [Fact]
    public void TheWebApiAndItsVatCheckAreRefusedBehindTheGate()
    {
        using (FormPlugin form = new FormPlugin())
        {
            // A parameter is added before the fill, yet after the refused fill webapi_sql_params
            // is null.
            form.webapi_add_sql_param("@id", "int", 4, 1);
            FormPlugin.Common_Output fill = form.webapi_dbres_fill_full("select 1", "db", "note");
            Assert.False(fill.is_succeeded);
            Assert.Null(form.webapi_sql_params);
            Assert.False(form.webapi_run_query("api/x", "{}", "x").is_succeeded);

            string logged = null;
            // The handler keeps only the log type and text; the refused VAT check logs as
            // ErrorMessage and returns false.
            TOnWriteLog log = (msg, type, color, bold, home, db, click, ext, font) => logged = type + " " + msg;
            FormPlugin.onWriteLog += log;
            try
            {
                Assert.False(form.CheckIfDravonixDisabledVAT());
                Assert.StartsWith("ErrorMessage ", logged);
            }
            finally
            {
                FormPlugin.onWriteLog -= log;
            }
        }
    }

    [Fact]
    public void ActivationCodesThatDoNotFitTheSerialAreRefused()
    {
        // -1 is the refusal result; codes of 15 and of 5 digits are both refused for this date.
        Assert.Equal(-1, FormPlugin.CheckActivationCode("20240117", "123456789012345"));
        Assert.Equal(-1, FormPlugin.CheckActivationCode("20240117", "12345"));
    }

    [Fact]
    public void TheSerialCodeIsFiveGroupsOfDigitsFromTheDiskId()
    {
        // GetSerialCode derives its groups from com_hdd_id, and the second call shows a fixed disk
        // id gives the same serial.
        FormPlugin.com_hdd_id = "WD-WCC4E1234567";
        try
        {
            string serial = FormPlugin.GetSerialCode();
            Assert.Matches("^[0-9]{3}(-[0-9]{3}){4}$", serial);
            Assert.Equal(serial, FormPlugin.GetSerialCode());
        }
        finally
        {
            FormPlugin.com_hdd_id = DBNull.Value;
        }
    }

    [Fact]
    public void TheDailyPasswordIsDigits()
    {
        // Only the shape, 4 to 6 digits, is checked, not the value for the date.
        Assert.Matches("^[0-9]{4,6}$", FormPlugin.GetDailyPwd(new DateTime(2026, 12, 14)));
    }
}

public class CheckTests
{
    /// <summary>
    /// Digits 3-4 give the year and 5-6 and 7-8 the month and day: '1290050512' is 5 May of year
    /// 90, and month 25 in '1205250512' is accepted as a 2000s birth date. Month 13, 30 February,
    /// month 00, eight characters and letters in front are refused.
    /// </summary>
    [Theory]
    [InlineData("1290050512", true)]
    [InlineData("1205250512", true)]
    [InlineData("1290130512", false)]
    [InlineData("1290023012", false)]
    [InlineData("1290000512", false)]
    [InlineData("12900505", false)]
    [InlineData("АБ90050512", false)]
    public void CheckRegnoReadsTheBirthDate(string regno, bool valid)
    {
        using (FormPlugin form = new FormPlugin())
        {
            Assert.Equal(valid, form.CheckRegno(regno));
        }
    }

    [Fact]
    public void CheckRegnoRefusesABirthYearStillToCome()
    {
        // With month 25 the year digits are read in the 2000s, so next year's last two digits make
        // a birth date still to come.
        string nextYear = (DateTime.Now.Year + 1).ToString().Substring(2);
        using (FormPlugin form = new FormPlugin())
        {
            Assert.False(form.CheckRegno("12" + nextYear + "250512"));
        }
    }

    /// <summary>
    /// For '4006381333931' the first twelve digits weighted 1,3,1,3… sum to 89, giving check digit
    /// 1, so a final 2 fails; 96385074 is the 8-digit form with check digit 4, and twelve digits or
    /// a letter are refused.
    /// </summary>
    [Theory]
    [InlineData("4006381333931", 13, true)]
    [InlineData("4006381333932", 13, false)]
    [InlineData("96385074", 8, true)]
    [InlineData("400638133393", 13, false)]
    [InlineData("40063813339x1", 13, false)]
    public void IsValidEanChecksTheCheckDigit(string code, int length, bool valid)
    {
        Assert.Equal(valid, FormPlugin.IsValidEan(code, length));
    }

    [Fact]
    public void DigitAndNumberChecks()
    {
        // IsNumeric refuses empty text and '-1'; DateToStr writes month and day without leading
        // zeros inside single quotes.
        Assert.True(FormPlugin.IsDigitsOnly("0123"));
        Assert.False(FormPlugin.IsDigitsOnly("12a"));
        Assert.True(FormPlugin.MiniFunc.IsNumeric("42"));
        Assert.False(FormPlugin.MiniFunc.IsNumeric(""));
        Assert.False(FormPlugin.MiniFunc.IsNumeric("-1"));
        Assert.True(FormPlugin.MiniFunc.isFloat("2.5"));
        Assert.False(FormPlugin.MiniFunc.isFloat("two"));
        Assert.Equal("'2024-2-9'", FormPlugin.MiniFunc.DateToStr(new DateTime(2024, 2, 9)));

        DataTable table = new DataTable();
        table.Columns.Add("id", typeof(int));
        table.Rows.Add(4);
        table.Rows.Add(9);
        // The row position comes back, 1 for value 9, or -1 when no row holds the value.
        Assert.Equal(1, FormPlugin.MiniFunc.GetTableRowIndex(table, 9, "id"));
        Assert.Equal(-1, FormPlugin.MiniFunc.GetTableRowIndex(table, 5, "id"));
    }

    [Fact]
    public void EscapingForLikeAndEquals()
    {
        // %, * and each bracket are wrapped in brackets so DataTable LIKE takes them literally,
        // and quotes are doubled; for '=' only the quote changes, since % means nothing there.
        Assert.Equal("50[%][*][[]a[]]''s", FormPlugin.EscapeLikeValue("50%*[a]'s"));
        Assert.Equal("O''Neil 50%", FormPlugin.EscapeEqualOperator("O'Neil 50%"));

        DataTable table = new DataTable();
        table.Columns.Add("name", typeof(string));
        table.Rows.Add("50% off");
        table.Rows.Add("500 off");
        // The escaped '0%' matches only '50% off'; unescaped, the pattern would also match '500
        // off'.
        Assert.Single(table.Select("name like '%" + FormPlugin.EscapeLikeValue("0%") + "%'"));
    }

    [Fact]
    public void IsnullAndNullifTreatNullAndDbNullAlike()
    {
        // ISNULL gives the fallback for both null and DBNull; NULLIF gives DBNull when the two are
        // equal, boxed 0 and 0 included, and passes a null first argument through as null.
        Assert.Equal(0, FormPlugin.ISNULL(DBNull.Value, 0));
        Assert.Equal(0, FormPlugin.ISNULL(null, 0));
        Assert.Equal(5, FormPlugin.ISNULL(5, 0));
        Assert.Equal(DBNull.Value, FormPlugin.NULLIF("x", "x"));
        Assert.Equal("y", FormPlugin.NULLIF("y", "x"));
        Assert.Equal(DBNull.Value, FormPlugin.NULLIF(0, 0));
        Assert.Null(FormPlugin.NULLIF(null, "x"));
    }

    [Fact]
    public void ReviseDateTimeTakesTheSystemTime()
    {
        DateTime system = new DateTime(2026, 12, 14, 9, 30, 15, 250);
        using (FormPlugin form = new FormPlugin())
        {
            // With the flag, a date of 1899-12-30 gets the system time of day and a date carrying
            // its own time is kept; without it, seconds and milliseconds come from the system time
            // and hours and minutes stay.
            Assert.Equal(new DateTime(1899, 12, 30, 9, 30, 15, 250), form.ReviseDateTime(new DateTime(1899, 12, 30), system, true));
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), form.ReviseDateTime(new DateTime(2026, 1, 2, 3, 4, 5), system, true));
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 15, 250), form.ReviseDateTime(new DateTime(2026, 1, 2, 3, 4, 5), system, false));
        }
    }

    [Fact]
    public void CheckOriginIsHereComparesTheWarehousePrefix()
    {
        using (FormPlugin form = new FormPlugin())
        {
            // With no warehouse set, '-1_5' is refused.
            Assert.False(form.CheckOriginIsHere("-1_5"));
            FormPlugin.DefaultSettings.active_warehouse_id = 3;
            try
            {
                Assert.True(form.CheckOriginIsHere("3_17"));
                // '31_17' is refused, so the whole prefix before '_' is compared, not its first
                // digit.
                Assert.False(form.CheckOriginIsHere("31_17"));
            }
            finally
            {
                FormPlugin.DefaultSettings.active_warehouse_id = -1;
            }
        }
    }

    [Fact]
    public void GetHashSha256HashesTheUtf32Text()
    {
        Assert.Equal("773a485daf4881b46ab35bd333b9796a6675db90111122f2c4cb10a31b1c0359", FormPlugin.getHashSha256("abc"));
    }

    [Fact]
    public void IsTokenValidReadsTheExpiry()
    {
        // Builds a three-part token whose middle part is base64url JSON holding exp as Unix
        // seconds in a string: '=' padding trimmed and '+' and '/' swapped for '-' and '_'.
        Func<DateTime, string> token = exp => "h." + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
            "{\"exp\":\"" + (long)(exp.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds + "\"}")).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".s";
        Assert.True(FormPlugin.IsTokenValid(token(DateTime.Now.AddHours(1))));
        // Five seconds before exp is already refused, so IsTokenValid keeps a margin of more than
        // that; empty text and text without dots are refused.
        Assert.False(FormPlugin.IsTokenValid(token(DateTime.Now.AddSeconds(5))));
        Assert.False(FormPlugin.IsTokenValid(string.Empty));
        Assert.False(FormPlugin.IsTokenValid("nodots"));
    }
}

public class TextTests
{
    [Fact]
    public void CyrillicFontConversionGoesBothWays()
    {
        using (FormPlugin form = new FormPlugin())
        {
            // Each Latin-1 character stands for a Cyrillic letter of the legacy font, as 'ª' for
            // 'Ө' and '¥' for '₮', and the second line maps back.
            Assert.Equal("Сайн уу? Өнөөдөр ₮5", form.ConvertAsciiToUnicode("Ñàéí óó? ªíººäºð ¥5"));
            Assert.Equal("Ñàéí óó? ªíººäºð ¥5", form.ConvertUnicodeToAscii("Сайн уу? Өнөөдөр ₮5"));
        }
    }

    /// <summary>
    /// Each non-zero result ends with a space while zero gives 'Nol' alone; 3004 has an empty
    /// hundreds group and 15 has its own teen word.
    /// </summary>
    [Theory]
    [InlineData(0, "Nol")]
    [InlineData(100, "Seratus ")]
    [InlineData(5000, "Lima Ribu ")]
    [InlineData(1200000, "Satu Juta Dua Ratus Ribu ")]
    [InlineData(3004, "Tiga Ribu Empat ")]
    [InlineData(98, "Sembilan Puluh Delapan ")]
    [InlineData(15, "Lima Belas ")]
    public void Num2textSpellsGroupsOfThree(long n, string words)
    {
        Assert.Equal(words, _static.num2text(n));
    }

    [Fact]
    public void ShortHashAndCulture()
    {
        // Eight upper-case hex digits, the same for the same text on every call.
        Assert.Matches("^[0-9A-F]{8}$", _static.GetShortHash("PluginInterface"));
        Assert.Equal(_static.GetShortHash("PluginInterface"), _static.GetShortHash("PluginInterface"));

        // _Culture replaces Resources with a new manager for the named resource set, and the
        // finally puts the original back for other tests.
        System.Resources.ResourceManager before = _static.Resources;
        Assert.Same(_static.rm, before);
        _static._Culture("PluginInterface.Properties.Resources", typeof(FormPlugin).Assembly);
        try
        {
            Assert.NotSame(before, _static.Resources);
            Assert.Equal("Nol", _static.Resources.GetString("Nol"));
        }
        finally
        {
            _static.Resources = before;
        }
    }
}

public class SettingsTests
{
    [Fact]
    public void CreateOrSaveParamsFileWritesTheSettings()
    {
        // CreateOrSaveParamsFile writes Params.txt beside the executable, 36 lines each ending in
        // '|'.
        string path = Path.Combine(Application.StartupPath, "Params.txt");
        FormPlugin.DefaultSettings.district_code = "0024";
        try
        {
            Assert.True(FormPlugin.DefaultSettings.CreateOrSaveParamsFile());
            string[] lines = File.ReadAllLines(path);
            Assert.Equal(36, lines.Length);
            Assert.Contains("HasJor=False|", lines);
            Assert.Contains("district_code=0024|", lines);
            // Booleans are written as True or False and dates as year-month-day.
            Assert.Contains("export_start_date=2000-01-01|", lines);
        }
        finally
        {
            // Restores the district code and deletes the file so later runs start without it.
            FormPlugin.DefaultSettings.district_code = "0001";
            File.Delete(path);
        }
    }
}

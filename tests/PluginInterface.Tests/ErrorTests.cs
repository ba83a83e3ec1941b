/*
 * Checks how _Error.Write turns a plain message or a coded exception into report text. Reports
 * gives SetOrShowErrMsg a hidden loading form so the text can be read back, and the handler
 * attached in the constructor counts onError raises, so each test asserts both the text and
 * whether onError fired.
 */
using System;
using PluginInterface;
using Xunit;

public class ErrorTests : IDisposable
{
    private readonly Reports reports = new Reports();
    private readonly _Error error = new _Error();
    private int raised;

    public ErrorTests()
    {
        error.onError += () => raised++;
    }

    public void Dispose()
    {
        reports.Dispose();
    }

    private static Exception Coded(string code, string message)
    {
        Exception exception = new Exception(message);
        // Write reads the code from this Data key, and the tests below use it to pick between a
        // short text and the full report.
        exception.Data["Exception_Common"] = code;
        return exception;
    }

    [Fact]
    public void AMessageIsReportedWithItsPlaceAndRaisesOnError()
    {
        error.Write("Sales", "FSale", "bad total");
        Assert.Equal("bad total…module：Sales…form：FSale", reports.Text);
        Assert.Equal(1, raised);
    }

    [Fact]
    public void SpecialCodesShowTheirShortMessageWithoutOnError()
    {
        // For 33301 only the message's leading word comes back, and neither special code raises
        // onError.
        error.Write("Sales", "FSale", Coded("33301", "Locked (一切) 資訊：detail"));
        Assert.Equal("Locked", reports.Text);

        error.Write("Sales", "FSale", Coded("13326", "in use"));
        Assert.EndsWith("此使用者已被勾選，不可刪除型號資料！<br>in use", reports.Text);
        Assert.Equal(0, raised);
    }

    [Fact]
    public void ACodeWhoseTextDoesNotMatchFallsThroughToTheFullReport()
    {
        error.Write("Sales", "FSale", Coded("85300", "other text"));
        Assert.Contains("other text", reports.Text);
        Assert.EndsWith("…module：Sales…form：FSale", reports.Text);
        Assert.Equal(1, raised);
    }
}

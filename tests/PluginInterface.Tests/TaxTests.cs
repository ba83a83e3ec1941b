using System;
using System.Diagnostics;
using System.Net;
using PluginInterface;
using Xunit;

/// <summary>Starts the tax-service stand-in and makes it the HTTP proxy, as http_proxy does for a run.</summary>
public sealed class TaxServiceFixture : IDisposable
{
    private readonly Process server;

    public TaxServiceFixture()
    {
        int port;
        // SqlServerFixture.Start launches the named process with "--port 0", and the port comes
        // back through the out parameter; the process is kept so Dispose can stop it.
        server = SqlServerFixture.Start("TaxServiceStandIn", "--port 0", out port);
        // The tests pass only tax numbers, so every lookup in the class depends on this
        // process-wide proxy setting.
        UseProxy("http://127.0.0.1:" + port);
    }

    public static void UseProxy(string address)
    {
        Environment.SetEnvironmentVariable("http_proxy", address);
        // The default proxy is rebuilt after the variable changes so later WebRequest calls see
        // the new value; passing null removes the variable.
        WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
    }

    public void Dispose()
    {
        // The proxy is cleared before the process is killed, so later requests are not sent to a
        // port that is closing.
        UseProxy(null);
        server.Kill();
        server.WaitForExit();
    }
}

public class TaxTests : IClassFixture<TaxServiceFixture>
{
    [Fact]
    public void AKnownNumberGivesItsNameThroughBothCalls()
    {
        Assert.Equal("Номин тэнгэр ХХК", FormPlugin.GetCompanyNameFromServer("5317878"));
        // The padded number expects the second lookup to accept surrounding spaces.
        FormPlugin.TaxNameServiceRes company = FormPlugin.GetCompanyNameFromServer2(" 6235972 ");
        Assert.True(company.found);
        Assert.Equal("Алтан говь трейд ХХК", company.name);
        Assert.True(company.vatpayer);
        Assert.False(company.citypayer);
        Assert.Equal("2019-07-01", company.vatpayerRegisteredDate);
    }

    [Fact]
    public void AnUnknownNumberIsNotFound()
    {
        Assert.Equal("ERR-19:Серверийн хариуг лавлахад алдаа гарлаа", FormPlugin.GetCompanyNameFromServer("0000000"));
        FormPlugin.TaxNameServiceRes company = FormPlugin.GetCompanyNameFromServer2("0000000");
        Assert.False(company.found);
        Assert.Null(company.name);
    }

    [Fact]
    public void WithTheServiceDownTheLookupsGiveTheirErrors()
    {
        string before = Environment.GetEnvironmentVariable("http_proxy");
        // Port 1 on loopback is expected to refuse connections, so both lookups take their
        // network-error path; the finally restores the previous proxy for the other tests.
        TaxServiceFixture.UseProxy("http://127.0.0.1:1");
        try
        {
            Assert.Equal("Интернэт холболтоо шалгана уу", FormPlugin.GetCompanyNameFromServer("5317878"));
            // When the network fails, the second lookup is expected to give null rather than a
            // result with found false.
            Assert.Null(FormPlugin.GetCompanyNameFromServer2("5317878"));
        }
        finally
        {
            TaxServiceFixture.UseProxy(before);
        }
    }

    [Fact]
    public void TheMerchantLookupsHiddenAddressKeepsItsErrorPath()
    {
        // The proxy is left pointing at the running server, yet the connection-error message is
        // expected.
        FormPlugin.Common_Output merchant = FormPlugin.GetMerchantTIN_by_regno("5317878");
        Assert.False(merchant.is_succeeded);
        Assert.Equal("Интернэт холболт эвдэрсэн байна. E-Barimt серверээс татахад алдаа гарлаа. Холболтоо шалгана уу.", merchant.msg);
    }
}

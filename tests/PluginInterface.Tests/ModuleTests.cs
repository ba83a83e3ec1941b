/*
 * Checks how FormPlugin modules are opened and answered. ShowDialog keeps the params a module is
 * given; the subclass reads them when shown and closes itself with a chosen DialogResult, which
 * maps to a ModuleResultType. ShowModule, UpdateProductCost and OpenExtForm reach the host through
 * the onSenderCallModule handler that Host installs, and without a host ShowModule returns
 * NotHavePermission.
 */
using System;
using System.Windows.Forms;
using PluginInterface;
using Xunit;

public class ModuleTests
{
    private sealed class Module : FormPlugin
    {
        public DialogResult closeWith;

        public Module()
        {
            Shown += (s, e) =>
            {
                // The result holds the param count, then the first param, so the assert shows
                // resultList comes back exactly as the module set it.
                resultList = new object[] { paramList.Length, paramList[0] };
                // Setting DialogResult in Shown closes the modal dialog at once, so no window
                // driver is needed.
                DialogResult = closeWith;
            };
        }
    }

    /// <summary>
    /// DialogResult.Abort maps to the member named About.
    /// </summary>
    [Theory]
    [InlineData(DialogResult.OK, ModuleResultType.OK)]
    [InlineData(DialogResult.Abort, ModuleResultType.About)]
    [InlineData(DialogResult.Yes, ModuleResultType.Yes)]
    public void ShowDialogKeepsParamsAndMapsTheResult(DialogResult closeWith, ModuleResultType expected)
    {
        using (Module module = new Module { closeWith = closeWith })
        {
            ModuleResult result = module.ShowDialog(this, "p1", 2);

            Assert.Equal(new object[] { "p1", 2 }, module.paramList);
            Assert.Equal(expected, result.resultType);
            Assert.Equal(new object[] { 2, "p1" }, result.resultList);
        }
    }

    [Fact]
    public void ShowModuleAsksTheHostAndRefusesWithoutOne()
    {
        // No Host is alive here, so no onSenderCallModule handler is attached.
        ModuleResult refused = FormPlugin.ShowModule("Products", 1);
        Assert.Equal(ModuleResultType.NotHavePermission, refused.resultType);
        Assert.Null(refused.resultList);

        using (Host host = new Host((name, param) => new object[] { DialogResult.Yes, true }))
        {
            ModuleResult result = FormPlugin.ShowModule("Products", 7, "x");
            Assert.Equal("Products", host.AskedName);
            Assert.Equal(new object[] { 7, "x" }, host.Asked);
            Assert.Equal(ModuleResultType.OK, result.resultType);

            Assert.Equal(DialogResult.Yes, FormPlugin.UpdateProductCost("1_5", true));
            Assert.Equal("UpdateProductCost", host.AskedName);
            // UpdateProductCost adds -1 after its two arguments and returns the first item of the
            // host's answer, here DialogResult.Yes.
            Assert.Equal(new object[] { "1_5", true, -1 }, host.Asked);

            using (FormPlugin form = new FormPlugin())
            {
                // The second argument picks the module: 'TRD' and 'IMP-2' lead to two module
                // names, and an unknown one returns false.
                Assert.True(form.OpenExtForm("1_5", "TRD"));
                Assert.Equal("TradeSalePurchase", host.AskedName);
                Assert.True(form.OpenExtForm("1_6", "IMP-2"));
                Assert.Equal("ImportForm", host.AskedName);
                Assert.False(form.OpenExtForm("1_6", "unknown"));
            }
        }
    }

    [Fact]
    public void ActionBridgeRaisesItsEvent()
    {
        using (FormPlugin form = new FormPlugin())
        {
            object[] got = null;
            form.onActionBridge += param => got = param;
            form._ActionBridge("refresh", 3);
            Assert.Equal(new object[] { "refresh", 3 }, got);
        }
    }
}

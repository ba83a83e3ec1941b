using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PluginInterface;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Answers the modal windows that the code under test opens: each new form is handed to the
/// answer function once, and message boxes are recorded with their text and closed.
/// </summary>
public sealed class Modal : IDisposable
{
    private static readonly FieldInfo MessageBoxText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)?.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
    private readonly Timer timer = new Timer { Interval = 50 };
    private readonly HashSet<Form> seen = new HashSet<Form>();
    private readonly Func<Form, DialogResult> answer;

    public List<string> Messages { get; } = new List<string>();

    /// <param name="answer">The result each form other than a message box gets; None, the default, leaves it open.</param>
    public Modal(Func<Form, DialogResult> answer = null, DialogResult messageBoxAnswer = DialogResult.OK)
    {
        this.answer = answer ?? (f => DialogResult.None);
        timer.Tick += (s, e) =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Visible || seen.Contains(form)) continue;
                if (MessageBoxText != null && MessageBoxText.DeclaringType.IsInstanceOfType(form))
                {
                    seen.Add(form);
                    Messages.Add((string)MessageBoxText.GetValue(form));
                    form.DialogResult = messageBoxAnswer;
                    continue;
                }
                DialogResult result = this.answer(form);
                if (result == DialogResult.None) continue;
                seen.Add(form);
                form.DialogResult = result;
            }
        };
        timer.Start();
    }

    public void Dispose()
    {
        timer.Dispose();
    }
}

/// <summary>Plays the host's part in module calls for as long as it lives.</summary>
public sealed class Host : IDisposable
{
    private readonly TOnSenderCallModule handler;

    public Host(Func<string, object[], object[]> module)
    {
        handler = (name, param) =>
        {
            AskedName = name;
            Asked = param;
            return new ModuleResult(ModuleResultType.OK, module(name, param));
        };
        FormPlugin.onSenderCallModule += handler;
    }

    public string AskedName { get; private set; }
    public object[] Asked { get; private set; }

    public void Dispose()
    {
        FormPlugin.onSenderCallModule -= handler;
    }
}

/// <summary>Catches what SetOrShowErrMsg reports by giving it a loading form that is not shown.</summary>
public sealed class Reports : IDisposable
{
    private readonly FLoadingForm loading = new FLoadingForm(() => { }, string.Empty);

    public Reports()
    {
        FormPlugin.fLoadingForm = loading;
    }

    public string Text { get { return loading.err_msg; } }

    public void Dispose()
    {
        FormPlugin.fLoadingForm = null;
        loading.Dispose();
    }
}

/*
 * Runs FormPlugin.ShowLoading with work that reports progress, success or an error, and checks
 * what reaches the user. While the work runs, fLoadingForm is set, so SetProcessMsg and
 * SetOrShowErrMsg write to that form; afterwards the form is cleared and its success or error text
 * appears in a message box that Modal records. With no loading form, SetOrShowErrMsg shows its own
 * box unless asked to stay silent.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PluginInterface;
using Xunit;

public class LoadingTests
{
    [Fact]
    public void ShowLoadingRunsTheProcessShowsProgressAndReportsSuccess()
    {
        string shownProgress = null;
        bool succeeded = false, failed = false;
        using (Modal modal = new Modal())
        {
            FormPlugin.ShowLoading(() =>
            {
                FormPlugin.SetProcessMsg("Step 1 of 2");
                // The pause lets the loading form show the progress text before the label is read
                // back through Invoke on its own thread.
                Thread.Sleep(300);
                Label label = FormPlugin.fLoadingForm.Controls.OfType<Label>().Single();
                shownProgress = (string)label.Invoke(new System.Func<string>(() => label.Text));
                // Setting success_msg makes ShowLoading show the 'Saved' box after a successful
                // run.
                FormPlugin.fLoadingForm.success_msg = "Saved";
            }, () => succeeded = true, () => failed = true, "Loading");

            Assert.Equal("Step 1 of 2", shownProgress);
            Assert.True(succeeded);
            Assert.False(failed);
            Assert.Equal(new[] { "Saved" }, modal.Messages);
            Assert.Null(FormPlugin.fLoadingForm);
        }
    }

    [Fact]
    public void AnErrorInsideShowLoadingGoesToTheLoadingFormAndTheErrorCallback()
    {
        bool succeeded = false, failed = false;
        using (Modal modal = new Modal())
        {
            // Reporting a message through SetOrShowErrMsg during the run is enough to fail it,
            // with no exception thrown, so only the error callback runs.
            FormPlugin.ShowLoading(() => FormPlugin.SetOrShowErrMsg("ERR: the store is closed"), () => succeeded = true, () => failed = true, "Loading");

            Assert.True(failed);
            Assert.False(succeeded);
            // The loading form's separator is a hidden string; its stand-in is empty, so the two
            // characters that ShowLoading cuts come off the message itself.
            Assert.Equal(new[] { "R: the store is closed" }, modal.Messages);

            failed = false;
            // A thrown exception takes the same path as a reported message.
            FormPlugin.ShowLoading(() => throw new System.IO.IOException("ERR: the disk is full"), () => succeeded = true, () => failed = true, "Loading");
            Assert.True(failed);
            Assert.False(succeeded);
            Assert.Equal("R: the disk is full", modal.Messages.Last());
        }
    }

    [Fact]
    public void SetOrShowErrMsgShowsAMessageBoxWhenNothingIsLoading()
    {
        using (Modal modal = new Modal())
        {
            // true keeps the first call silent, so only 'Shown' produces a box.
            FormPlugin.SetOrShowErrMsg("silent", true);
            FormPlugin.SetOrShowErrMsg("Shown");
            Assert.Equal(new[] { "Shown" }, modal.Messages);
        }
    }
}

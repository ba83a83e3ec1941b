using System;

namespace PluginInterface
{
    public partial class FLoadingForm
    {
        private sealed partial class ProgressHandlerState
        {
            /// <summary>
            /// Shows the text that SetProcessMessage reported.
            /// </summary>
            public void ShowProgress()
            {
                Owner.lblMessage.Text = Convert.ToString(ProgressEventArgs.UserState);
            }
        }
    }
}

using System;
using System.Windows.Forms;

namespace PluginInterface
{
    public partial class DravonixGridLookUpEdit
    {
        internal sealed partial class DropDownForm
        {
            private void grip_MouseDown(object sender, MouseEventArgs e)
            {
            }

            private void grip_MouseMove(object sender, MouseEventArgs e)
            {
            }

            private void grip_MouseUp(object sender, MouseEventArgs e)
            {
            }

            private void CloseButton_Click(object sender, EventArgs e)
            {
            }
        }
    }
}

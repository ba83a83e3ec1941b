/*
 * Lets the user resize the popup by dragging its corner grip and close it with a button. A left
 * press records the screen point and the size at that moment, each move while the drag lasts sets
 * the size to the start size plus the distance travelled, and any release ends the drag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PluginInterface
{
    public partial class DravonixGridLookUpEdit
    {
        internal sealed partial class DropDownForm
        {
            private Point resizeStart;
            private Size sizeAtResizeStart;

            /// <summary>
            /// Pressing the corner grip starts a resize from where the mouse is.
            /// </summary>
            private void grip_MouseDown(object sender, MouseEventArgs e)
            {
                if (e.Button != MouseButtons.Left)
                {
                    return;
                }
                resizing = true;
                // Screen coordinates are used because the grip moves with the growing popup, so
                // client coordinates would shift under the mouse.
                resizeStart = grip.PointToScreen(e.Location);
                sizeAtResizeStart = Size;
            }

            /// <summary>
            /// While the grip is held, the popup follows the mouse, never below MinimumSize.
            /// </summary>
            private void grip_MouseMove(object sender, MouseEventArgs e)
            {
                if (!resizing)
                {
                    return;
                }
                Point now = grip.PointToScreen(e.Location);
                // Starting at 300×200 from screen point (500,400), a mouse at (540,380) gives
                // 340×180, with each side raised to MinimumSize when smaller.
                Size = new Size(Math.Max(MinimumSize.Width, sizeAtResizeStart.Width + now.X - resizeStart.X),
                    Math.Max(MinimumSize.Height, sizeAtResizeStart.Height + now.Y - resizeStart.Y));
            }

            private void grip_MouseUp(object sender, MouseEventArgs e)
            {
                resizing = false;
            }

            private void CloseButton_Click(object sender, EventArgs e)
            {
                Close();
            }
        }
    }
}

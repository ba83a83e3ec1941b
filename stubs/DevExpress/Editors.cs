// Stand-in for DevExpress.XtraEditors on plain WinForms: XtraForm is a Form, SimpleButton a
// Button, LabelControl a Label, PanelControl a Panel, PictureEdit a PictureBox and the text
// editors are TextBoxes that keep an EditValue beside their text.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public enum ImageLocation { Default, MiddleCenter, MiddleLeft, MiddleRight }

    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }

    public class XtraForm : Form
    {
        public XtraForm()
        {
            Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public class SimpleButton : Button
    {
        private BorderStyles buttonStyle;
        private ImageLocation imageLocation;

        public SimpleButton()
        {
            Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public BorderStyles ButtonStyle
        {
            get { return buttonStyle; }
            set
            {
                buttonStyle = value;
                Invalidate();
            }
        }

        public ImageLocation ImageLocation
        {
            get { return imageLocation; }
            set { imageLocation = value; Invalidate(); }
        }

        /// <summary>
        /// Paints the face itself: Mono's button leaves out a text that is taller than its inner
        /// area, as on the small editor buttons.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle face = ClientRectangle;
            e.Graphics.Clear(BackColor);
            if (buttonStyle == BorderStyles.Default)
            {
                ControlPaint.DrawButton(e.Graphics, face, ButtonState.Normal);
            }
            else if (buttonStyle != BorderStyles.NoBorder)
            {
                ControlPaint.DrawBorder(e.Graphics, face, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            }
            if (Image != null)
            {
                // Only MiddleLeft and MiddleRight move the image, to 3 pixels from an edge; every
                // other location centres it. The text is always centred over the whole face,
                // whereas a DevExpress button places the text beside the image.
                int x = imageLocation == ImageLocation.MiddleLeft ? 3 : imageLocation == ImageLocation.MiddleRight ? Width - Image.Width - 3 : (Width - Image.Width) / 2;
                e.Graphics.DrawImage(Image, x, (Height - Image.Height) / 2, Image.Width, Image.Height);
            }
            TextRenderer.DrawText(e.Graphics, Text, Font, face, Enabled ? ForeColor : SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);
        }
    }

    public class LabelControl : Label
    {
        private LabelAutoSizeMode autoSizeMode = LabelAutoSizeMode.Default;

        public LabelControl()
        {
            AutoSize = true;
            Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();

        /// <summary>Vertical keeps the width and wraps the text; None keeps the size as set.</summary>
        public LabelAutoSizeMode AutoSizeMode
        {
            get { return autoSizeMode; }
            set
            {
                autoSizeMode = value;
                AutoSize = value == LabelAutoSizeMode.Default || value == LabelAutoSizeMode.Horizontal;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TextAlign = Appearance.TextOptions.HAlignment == HorzAlignment.Center ? ContentAlignment.TopCenter
                : Appearance.TextOptions.HAlignment == HorzAlignment.Far ? ContentAlignment.TopRight : ContentAlignment.TopLeft;
            base.OnPaint(e);
        }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        private BorderStyles borderStyle = BorderStyles.Default;

        public PanelControl()
        {
            Appearance.Changed += (s, e) =>
            {
                Appearance.ApplyTo(this);
                Invalidate();
            };
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();

        /// <summary>NoBorder draws none; the others draw a line in Appearance.BorderColor.</summary>
        public new BorderStyles BorderStyle
        {
            get { return borderStyle; }
            set { borderStyle = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (borderStyle == BorderStyles.NoBorder) return;
            Color color = Appearance.BorderColor != Color.Empty ? Appearance.BorderColor : SystemColors.ControlDark;
            using (Pen pen = new Pen(color))
            {
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class PictureEdit : PictureBox
    {
        private readonly RepositoryItemPictureEdit properties = new RepositoryItemPictureEdit();

        public PictureEdit()
        {
            SizeMode = PictureBoxSizeMode.Zoom;
            properties.Changed += (s, e) =>
            {
                BorderStyle = properties.BorderStyle == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            };
        }

        public RepositoryItemPictureEdit Properties { get { return properties; } }

        /// <summary>The picture itself: an Image, or null for none.</summary>
        public object EditValue
        {
            get { return Image; }
            // A value that is not an Image, such as an array of image bytes, shows no picture in
            // this stub; DevExpress's PictureEdit also accepts image bytes.
            set { Image = value as Image; }
        }
    }
}

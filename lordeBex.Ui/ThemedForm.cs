using System;
using System.Drawing;
using System.Windows.Forms;

namespace lordeBex.Ui
{
    /// <summary>
    /// A form in the theme's colours and font with a dark title bar. Between BeginLayout and
    /// EndLayout controls are placed in 96-DPI units; EndLayout scales the form and its controls.
    /// </summary>
    internal class ThemedForm : Form
    {
        public ThemedForm()
        {
            BackColor = Theme.Background;
            ForeColor = Theme.Text;
            Font = Theme.Font(9.5f);
        }

        protected void BeginLayout()
        {
            SuspendLayout();
            AutoScaleMode = AutoScaleMode.None;
        }

        protected void EndLayout(int width, int height)
        {
            ClientSize = new Size(width, height);
            if (Theme.ScaleFactor != 1f)
                Scale(new SizeF(Theme.ScaleFactor, Theme.ScaleFactor));
            ResumeLayout();
        }

        protected static Label CreateLabel(string text, Font font, Color foreColor, Rectangle bounds, Color backColor)
        {
            return new Label
            {
                Text = text,
                Font = font,
                ForeColor = foreColor,
                BackColor = backColor,
                Bounds = bounds,
                AutoEllipsis = true
            };
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            NativeMethods.UseDarkTitleBar(Handle, Theme.Background);
        }
    }
}

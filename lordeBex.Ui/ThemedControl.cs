using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace lordeBex.Ui
{
    /// <summary>A double-buffered control that paints itself in the theme.</summary>
    internal class ThemedControl : Control
    {
        public ThemedControl()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Theme.Background;
        }

        /// <summary>Fills the control with its parent's background, or its own without a parent.</summary>
        protected void PaintParentBackground(Graphics g)
        {
            g.Clear(Parent?.BackColor ?? BackColor);
        }

        /// <summary>Anti-aliased shapes and text.</summary>
        protected static void PrepareGraphics(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
        }

        /// <summary>A length in 96-DPI units, scaled to the screen.</summary>
        protected static float Dpi(float value)
        {
            return Theme.Scale(value);
        }
    }
}

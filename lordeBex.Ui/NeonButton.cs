/*
 * Owner-drawn push button. Mouse and focus events and most property setters update the hovered,
 * pressed and default flags or the style settings, then call Invalidate. OnPaint rebuilds the look
 * from that state in three passes: fill, keyboard focus ring, then content in either the inline or
 * the large tile layout. As an IButtonControl it lets a form mark it default through NotifyDefault
 * and trigger it through PerformClick. Each click copies a non-None DialogResult onto the owning
 * form, which is how MessageDialog's buttons end the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace lordeBex.Ui
{
    /// <summary>
    /// A flat, themed push button with neon-green accenting. Supports three styles,
    /// hover/pressed feedback and keyboard focus (implements <see cref="IButtonControl"/>,
    /// so it works as an Accept/Cancel button on a <see cref="ThemedForm"/>).
    /// </summary>
    internal sealed class NeonButton : ThemedControl, IButtonControl
    {
        /// <summary>
        /// Buttons start in the Secondary style until Style is set.
        /// </summary>
        private NeonButtonStyle style = NeonButtonStyle.Secondary;
        private string subtitle;
        private string icon;
        private bool large;
        private bool hovered;
        private bool pressed;
        /// <summary>
        /// Set by the form through NotifyDefault; only the Secondary border reads it.
        /// </summary>
        private bool isDefault;

        public NeonButton()
        {
            Cursor = Cursors.Hand;
            TabStop = true;
            Size = new Size(96, 32);
            AccessibleRole = AccessibleRole.PushButton;
        }

        public NeonButtonStyle Style
        {
            get { return style; }
            set { style = value; Invalidate(); }
        }

        /// <summary>Secondary line shown under the label in the large tile layout.</summary>
        public string Subtitle
        {
            get { return subtitle; }
            set { subtitle = value; Invalidate(); }
        }

        /// <summary>Fluent icon glyph painted before the label.</summary>
        public string Icon
        {
            get { return icon; }
            set { icon = value; Invalidate(); }
        }

        /// <summary>Primary style only: fills with a horizontal gradient instead of a solid color.</summary>
        public bool Gradient { get; set; }

        /// <summary>Large tile layout: icon left, label and subtitle stacked, left-aligned.</summary>
        public bool Large
        {
            get { return large; }
            set { large = value; Invalidate(); }
        }

        /// <summary>Result assigned to the owning form when this button is clicked.</summary>
        [DefaultValue(DialogResult.None)]
        public DialogResult DialogResult { get; set; }

        /// <summary>
        /// The form calls this when the button becomes or stops being its default button; the
        /// repaint lets the border change.
        /// </summary>
        public void NotifyDefault(bool value)
        {
            isDefault = value;
            Invalidate();
        }

        public void PerformClick()
        {
            // A disabled or hidden button ignores programmatic and keyboard clicks.
            if (Enabled && Visible) OnClick(EventArgs.Empty);
        }

        protected override void OnClick(EventArgs e)
        {
            var form = FindForm();
            // The form result is set before base.OnClick raises Click, so Click handlers run with
            // it already set and can still change it. Setting the result on a form shown modally
            // closes it.
            if (form != null && DialogResult != DialogResult.None) form.DialogResult = DialogResult;
            base.OnClick(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // The hand cursor is offered only while the button can be clicked.
            Cursor = Enabled ? Cursors.Hand : Cursors.Default;
            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            hovered = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            hovered = false;
            // Leaving also drops pressed, so dragging off while holding the mouse clears the
            // pressed look.
            pressed = false;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Only the left button shows the pressed state and takes focus; other buttons just run
            // the base handler.
            if (e.Button != MouseButtons.Left) return;
            pressed = true;
            Focus();
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            pressed = false;
            Invalidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Space and Return both click, and marking the key handled stops further processing of
            // it.
            if (e.KeyCode != Keys.Space && e.KeyCode != Keys.Return) return;
            e.Handled = true;
            PerformClick();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Focus changes repaint so PaintFocus can add or remove the ring.
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            PaintParentBackground(g);
            PrepareGraphics(g);

            // Inset by 0.5px so the 1px border is crisp (and doesn't bleed into neighbors).
            var bounds = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
            // The corner radius of 6 goes through Dpi, the same conversion used for every spacing
            // below.
            float radius = Dpi(6);

            using (GraphicsPath path = Theme.RoundedRectangle(bounds, radius))
            {
                // Fill and focus ring share the rounded path of the outer bounds; content is drawn
                // last so it lands on top.
                PaintFill(g, path, bounds);
                PaintFocus(g, bounds, radius);
            }
            PaintContent(g, Rectangle.Round(bounds));
        }

        private void PaintFill(Graphics g, GraphicsPath path, RectangleF bounds)
        {
            // Disabled buttons get a flat fill with no border and no hover response. Ghost takes
            // the parent's back color (Surface when unparented) so it blends into the background,
            // and the other styles use SurfaceRaised.
            if (!Enabled)
            {
                using (var brush = new SolidBrush(style == NeonButtonStyle.Ghost
                    ? (Parent == null ? Theme.Surface : Parent.BackColor)
                    : Theme.SurfaceRaised))
                    g.FillPath(brush, path);
                return;
            }

            switch (style)
            {
                case NeonButtonStyle.Primary:
                    // Hover and pressed share one lighter accent. With Gradient set, that accent
                    // becomes the left end of a horizontal blend to AccentGradientEnd.
                    Color accent = hovered || pressed ? Theme.AccentHover : Theme.Accent;
                    if (Gradient)
                    {
                        using (var brush = new LinearGradientBrush(bounds, accent,
                            Theme.AccentGradientEnd, LinearGradientMode.Horizontal))
                            g.FillPath(brush, path);
                    }
                    else
                    {
                        using (var brush = new SolidBrush(accent)) g.FillPath(brush, path);
                    }
                    break;
                case NeonButtonStyle.Secondary:
                    using (var brush = new SolidBrush(hovered || pressed ? Theme.SurfaceHover : Theme.SurfaceRaised))
                        g.FillPath(brush, path);
                    // Hovering or being the form's default strengthens the border.
                    using (var pen = new Pen(hovered || isDefault ? Theme.BorderStrong : Theme.Border, 1))
                        g.DrawPath(pen, path);
                    break;
                case NeonButtonStyle.Ghost:
                    // Ghost paints nothing at rest, so only its text shows.
                    if (hovered || pressed)
                        using (var brush = new SolidBrush(Theme.SurfaceRaised)) g.FillPath(brush, path);
                    break;
            }
        }

        private void PaintFocus(Graphics g, RectangleF bounds, float radius)
        {
            if (!Focused || !ShowFocusCues) return;  // keyboard focus only (WinForms focus cues)
            // On Primary the ring is pulled in by 2 scaled pixels so it shows inside the accent
            // fill in OnAccent; other styles trace the outer edge in AccentText. The radius
            // shrinks to match, e.g. 6 becomes 4 at 100 percent scale, and Math.Max keeps it at
            // least 1.
            RectangleF focusBounds = style == NeonButtonStyle.Primary
                ? RectangleF.Inflate(bounds, -Dpi(2), -Dpi(2))
                : bounds;
            float focusRadius = Math.Max(1, radius - (style == NeonButtonStyle.Primary ? Dpi(2) : 0));
            using (GraphicsPath path = Theme.RoundedRectangle(focusBounds, focusRadius))
            using (var pen = new Pen(style == NeonButtonStyle.Primary ? Theme.OnAccent : Theme.AccentText, 1))
                g.DrawPath(pen, path);
        }

        private void PaintContent(Graphics g, Rectangle bounds)
        {
            Color textColor;
            // Disabled wins over every style; Ghost text brightens from AccentText to Text on
            // hover.
            if (!Enabled)
                textColor = Theme.TextDim;
            else if (style == NeonButtonStyle.Primary)
                textColor = Theme.OnAccent;
            else if (style == NeonButtonStyle.Ghost)
                textColor = hovered ? Theme.Text : Theme.AccentText;
            else
                textColor = Theme.Text;

            // Large switches to the tile layout; both layouts use the text color chosen above.
            if (large) { PaintTile(g, bounds, textColor); return; }
            PaintInline(g, bounds, textColor);
        }

        /// <summary>Dashboard tile: Fluent icon left, label (+ subtitle) right, left-aligned.</summary>
        private void PaintTile(Graphics g, Rectangle bounds, Color textColor)
        {
            // 18 scaled pixels of left padding; half of it is kept free at the right end of the
            // text.
            int pad = (int)Dpi(18);
            int x = bounds.X + pad;

            // An icon is drawn only when Icon is set and the icon font is available; otherwise
            // text starts right at the padding.
            Font iconFont = icon == null ? null : Theme.IconFont(20);
            if (iconFont != null)
            {
                Size glyph = TextRenderer.MeasureText(g, icon, iconFont,
                    Size.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
                var glyphRect = new Rectangle(x, bounds.Y, glyph.Width, bounds.Height);
                // The icon uses AccentText unless the button is Primary or disabled, where it
                // matches the text color.
                TextRenderer.DrawText(g, icon, iconFont, glyphRect,
                    style == NeonButtonStyle.Primary || !Enabled ? textColor : Theme.AccentText,
                    TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                x += glyph.Width + (int)Dpi(14);
            }

            Font titleFont = Theme.SemiboldFont(12.5f);
            Font subFont = Theme.Font(8.5f);
            // Heights come from the fixed "Ag" sample rather than Text, so line height doesn't
            // depend on the label's letters; an empty subtitle contributes zero.
            int titleHeight = TextRenderer.MeasureText(g, "Ag", titleFont).Height;
            int subHeight = string.IsNullOrEmpty(subtitle) ? 0
                : TextRenderer.MeasureText(g, "Ag", subFont).Height;
            // Centers the title-plus-subtitle stack: a 72 px tile with 23 px and 15 px lines puts
            // the title top at (72 - 23 - 15) / 2 = 17.
            int titleTop = bounds.Y + (bounds.Height - titleHeight - subHeight) / 2;
            int textWidth = bounds.Right - x - pad / 2;

            TextRenderer.DrawText(g, Text, titleFont,
                new Rectangle(x, titleTop, textWidth, titleHeight), textColor,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            if (subHeight > 0)
            {
                // The subtitle is dimmed like the title when disabled, uses OnAccent on Primary
                // and TextMuted otherwise.
                Color subColor = !Enabled ? Theme.TextDim
                    : style == NeonButtonStyle.Primary ? Theme.OnAccent : Theme.TextMuted;
                TextRenderer.DrawText(g, subtitle, subFont,
                    new Rectangle(x, titleTop + titleHeight, textWidth, subHeight), subColor,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            }
        }

        /// <summary>Inline button: optional icon + centered label, one line.</summary>
        private void PaintInline(Graphics g, Rectangle bounds, Color textColor)
        {
            Font mainFont = Theme.SemiboldFont(9.5f);
            Font iconFont = icon == null ? null : Theme.IconFont(10);
            Size textSize = TextRenderer.MeasureText(g, Text, mainFont,
                Size.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            Size iconSize = iconFont == null ? Size.Empty
                : TextRenderer.MeasureText(g, icon, iconFont,
                    Size.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            // A gap is inserted only when there is both an icon and some text.
            int gap = iconFont != null && Text.Length > 0 ? (int)Dpi(7) : 0;

            // Centers icon, gap and text as one group: a 130 px button with a 12 px icon, 7 px gap
            // and 40 px label starts at (130 - 59) / 2 = 35.
            int x = bounds.X + (bounds.Width - iconSize.Width - gap - textSize.Width) / 2;
            if (iconFont != null)
            {
                var iconRect = new Rectangle(x, bounds.Y, iconSize.Width, bounds.Height);
                TextRenderer.DrawText(g, icon, iconFont, iconRect, textColor,
                    TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                x += iconSize.Width + gap;
            }

            // The text box runs to the right edge, so the ellipsis appears only when the label is
            // wider than the remaining space.
            var textRect = new Rectangle(x, bounds.Y, bounds.Right - x, bounds.Height);
            TextRenderer.DrawText(g, Text, mainFont, textRect, textColor,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix |
                TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
    }
}

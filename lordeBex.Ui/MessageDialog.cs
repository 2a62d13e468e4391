/*
 * Builds and shows a themed modal message dialog. The private constructor lays out a badge for the
 * message kind, a title, a word-wrapped message sized to its text, and a bottom strip with one or
 * two buttons whose DialogResult values end the dialog. Create returns the unshown form for the
 * caller to show and dispose. Show owns the whole lifetime and centers on the screen when there is
 * no owner. The nested IconBadge paints the tinted circle and glyph picked by the kind, and
 * NativeMethods wraps the two Win32 calls used for window chrome and text-box placeholders.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace lordeBex.Ui
{
    /// <summary>
    /// Themed message box — the themed counterpart of <see cref="MessageBox"/>
    /// used wherever the launcher needs the user's attention.
    /// </summary>
    internal sealed class MessageDialog : ThemedForm
    {
        /// <summary>
        /// Fixed dialog width, used for the button strip and passed to EndLayout as the final
        /// width.
        /// </summary>
        private const int Width96 = 460;

        private MessageDialog(string title, string message, MessageKind kind,
            string primary, string secondary)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            // Every control is added between this call and EndLayout, which receives the width and
            // the bottom of the button strip as the content height.
            BeginLayout();

            var badge = new IconBadge(kind) { Bounds = new Rectangle(24, 24, 44, 44) };
            Controls.Add(badge);

            var titleLabel = CreateLabel(title, Theme.SemiboldFont(12.5f), Theme.Text,
                new Rectangle(84, 22, 352, 26), Theme.Background);
            Controls.Add(titleLabel);

            // Measure how tall the message needs to be before placing anything below it.
            Size measured = TextRenderer.MeasureText(message, Theme.Font(9.5f, FontStyle.Regular),
                new Size((int)Theme.Scale(352), int.MaxValue),
                TextFormatFlags.WordBreak);
            // The text is measured at the scaled width, then divided back by the scale factor so
            // its height is in the same unscaled units as the rectangles used here. For example, a
            // measured 60 px at factor 1.5 gives 40.
            int messageHeight = (int)Math.Ceiling(measured.Height / Theme.ScaleFactor);
            Label messageLabel = CreateLabel(message, Theme.Font(9.5f, FontStyle.Regular),
                Theme.TextMuted, new Rectangle(84, 52, 352, messageHeight + 4), Theme.Background);
            messageLabel.AutoEllipsis = false;
            Controls.Add(messageLabel);

            // Whichever of badge or message reaches lower decides where the buttons begin. With
            // the rectangles as given, a 40-unit message label ends at 96, below the badge's 68,
            // so the strip starts at 120 and the form ends at 184.
            int contentBottom = Math.Max(badge.Bottom, messageLabel.Bottom) + 24;
            var buttons = new Panel
            {
                Bounds = new Rectangle(0, contentBottom, Width96, 64),
                BackColor = Theme.Surface
            };
            Controls.Add(buttons);

            // An error with a single button uses the quieter Secondary style; every other
            // combination uses Primary.
            var okButton = new NeonButton
            {
                Text = primary,
                Style = kind == MessageKind.Error && secondary == null
                    ? NeonButtonStyle.Secondary : NeonButtonStyle.Primary,
                DialogResult = DialogResult.OK,
                BackColor = Theme.Surface,
                Bounds = new Rectangle(306, 14, 130, 36)
            };
            buttons.Controls.Add(okButton);
            AcceptButton = okButton;

            if (secondary != null)
            {
                // Placed 12 units left of the OK button: 306 - 12 - 120 = 174.
                var secondaryButton = new NeonButton
                {
                    Text = secondary,
                    Style = NeonButtonStyle.Secondary,
                    DialogResult = DialogResult.Cancel,
                    BackColor = Theme.Surface,
                    Bounds = new Rectangle(okButton.Left - 12 - 120, 14, 120, 36)
                };
                buttons.Controls.Add(secondaryButton);
                CancelButton = secondaryButton;
            }
            else
            {
                // With only one button Escape also triggers it, so the dialog returns OK either
                // way.
                CancelButton = okButton;
            }

            EndLayout(Width96, buttons.Bottom);
        }

        /// <summary>Creates the dialog without showing it.</summary>
        internal static Form Create(string title, string message, MessageKind kind,
            string primary = "OK", string secondary = null)
        {
            // Ownership passes to the caller, who must show and dispose the form.
            return new MessageDialog(title, message, kind, primary, secondary);
        }

        /// <summary>
        /// Shows a themed message box, centered over <paramref name="owner"/> when given.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string title, string message,
            MessageKind kind, string primary = "OK", string secondary = null)
        {
            // The using block disposes the form once ShowDialog has returned its result.
            using (var dialog = new MessageDialog(title, message, kind, primary, secondary))
            {
                // With no owner there is nothing to center over, so the dialog centers on the
                // screen and gets its own taskbar entry.
                if (owner == null)
                {
                    dialog.StartPosition = FormStartPosition.CenterScreen;
                    dialog.ShowInTaskbar = true;
                }

                return dialog.ShowDialog(owner);
            }
        }

        /// <summary>Kind-colored circular badge with a Fluent icon.</summary>
        private sealed class IconBadge : ThemedControl
        {
            private readonly MessageKind kind;

            public IconBadge(MessageKind kind)
            {
                this.kind = kind;
                BackColor = Theme.Background;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                PaintParentBackground(g);
                PrepareGraphics(g);

                Color color;
                string glyph;
                switch (kind)
                {
                    case MessageKind.Success: color = Theme.Success; glyph = "\uE73E"; break;
                    case MessageKind.Warning: color = Theme.Warning; glyph = "\uE7BA"; break;
                    case MessageKind.Error: color = Theme.Error; glyph = "\uEA39"; break;
                    case MessageKind.Question:
                        color = Theme.AccentText; glyph = "\uE9CE"; break;
                    // Question and any unlisted kind share the accent color but use different
                    // glyphs.
                    default: color = Theme.AccentText; glyph = "\uE946"; break;
                }

                // Inset by one pixel and shrunk by three so the 1 px outline stays inside the
                // control bounds.
                var circle = new RectangleF(1, 1, Width - 3, Height - 3);
                // A faint fill (alpha 40) with a stronger outline (alpha 160), both in the same
                // kind color.
                using (var fill = new SolidBrush(Theme.WithAlpha(color, 40)))
                    g.FillEllipse(fill, circle);
                using (var stroke = new Pen(Theme.WithAlpha(color, 160), 1))
                    g.DrawEllipse(stroke, circle);

                Font icon = Theme.IconFont(15);
                // Without an icon font only the tinted circle is painted.
                if (icon != null)
                {
                    TextRenderer.DrawText(g, glyph, icon, Rectangle.Round(circle), color,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter |
                        TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
                }
            }
        }
    }

    /// <summary>Win32 chrome helpers: dark title bar (DWM) and edit cue text (EM_SETCUEBANNER).</summary>
    internal static class NativeMethods
    {
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE_OLD = 19;
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;
        private const int DWMWA_CAPTION_COLOR = 35;

        private const int EM_SETCUEBANNER = 0x1501;

        [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

        /// <summary>
        /// Colors the window's non-client title bar for dark mode. Silently does nothing
        /// on systems where the DWM attribute is unavailable.
        /// </summary>
        public static void UseDarkTitleBar(IntPtr handle, Color caption)
        {
            // A missing dwmapi.dll or missing export is swallowed, making the call a no-op.
            // Failing HRESULTs are ignored as well, and other exceptions still propagate.
            try
            {
                int dark = 1;
                // DwmSetWindowAttribute returns an HRESULT; a nonzero result for attribute 20
                // triggers a retry with attribute 19.
                if (DwmSetWindowAttribute(handle, DWMWA_USE_IMMERSIVE_DARK_MODE, ref dark, sizeof(int)) != 0)
                    DwmSetWindowAttribute(handle, DWMWA_USE_IMMERSIVE_DARK_MODE_OLD, ref dark, sizeof(int));

                // Packs the color as a COLORREF with red in the low byte: R 0x20, G 0x30, B 0x40
                // gives 0x403020.
                int color = caption.R | (caption.G << 8) | (caption.B << 16);
                DwmSetWindowAttribute(handle, DWMWA_CAPTION_COLOR, ref color, sizeof(int));
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        /// <summary>Sets the placeholder ("cue") text shown by a TextBox when it is empty.</summary>
        public static void SetCueBanner(TextBox textBox, string text)
        {
            // Nothing happens before the handle exists, so callers must call this after the
            // TextBox handle is created. wParam 1 keeps the cue visible while the box has focus,
            // and a null text becomes an empty string.
            if (textBox.IsHandleCreated)
                SendMessage(textBox.Handle, EM_SETCUEBANNER, new IntPtr(1), text ?? "");
        }
    }
}

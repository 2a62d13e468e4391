/*
 * Footer status line. Set or the State setter picks the dot color and starts a 40 ms pulse timer
 * for Busy, stopping it for any other state. Each tick advances a sine phase and repaints. OnPaint
 * blends the dot toward the parent's background along that wave, then draws the text, in the error
 * color when the state is Error.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace lordeBex.Ui
{
    /// <summary>
    /// Small status dot plus a text label (used in the footer). The dot pulses gently
    /// while <see cref="State"/> is <see cref="IndicatorState.Busy"/>.
    /// </summary>
    internal sealed class StatusIndicator : ThemedControl
    {
        private IndicatorState state;
        /// <summary>
        /// Angle in radians for the pulse sine; it keeps growing and is never reset.
        /// </summary>
        private float phase;
        private readonly System.Windows.Forms.Timer pulse = new System.Windows.Forms.Timer { Interval = 40 };
        private readonly ToolTip toolTip = new ToolTip();

        public StatusIndicator()
        {
            Size = new Size(200, 20);
            // 0.12 rad every 40 ms gives one full pulse in about 52 ticks, roughly 2.1 seconds.
            pulse.Tick += (sender, e) => { phase += 0.12f; Invalidate(); };
        }

        public IndicatorState State
        {
            get { return state; }
            set
            {
                state = value;
                if (state == IndicatorState.Busy) pulse.Start();
                else pulse.Stop();
                Invalidate();
            }
        }

        /// <summary>Sets the text and optional hover detail in one step.</summary>
        public void Set(IndicatorState newState, string text, string details = null)
        {
            Text = text;
            // Text is set first, then State, whose setter repaints. The tooltip falls back to the
            // visible text when no details are given.
            State = newState;
            toolTip.SetToolTip(this, details ?? text);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        private Color DotColor
        {
            get
            {
                switch (state)
                {
                    case IndicatorState.Ok: return Theme.Success;
                    case IndicatorState.Warning: return Theme.Warning;
                    case IndicatorState.Error: return Theme.Error;
                    // Busy shares the neutral color with any unlisted state; only its pulsing sets
                    // it apart.
                    case IndicatorState.Busy: return Theme.Neutral;
                    default: return Theme.Neutral;
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Solid clear with the parent's background color.
            g.Clear(Parent?.BackColor ?? BackColor);
            PrepareGraphics(g);

            float dimension = Dpi(8);
            float centerY = Height / 2f;
            // The dot sits 4 scaled pixels from the left edge, vertically centered.
            var dot = new RectangleF(Dpi(1) + Dpi(3), centerY - dimension / 2, dimension, dimension);

            Color color = DotColor;
            if (state == IndicatorState.Busy)
            {
                // Pulse between the background and the full neutral color.
                float t = ((float)Math.Sin(phase) + 1f) / 2f;
                // t runs from 0 to 1, so the blend factor runs from 0.35 to 1 and the dot never
                // fades fully into the background.
                color = Theme.Blend(Parent?.BackColor ?? BackColor, color, 0.35f + 0.65f * t);
            }
            using (var brush = new SolidBrush(color)) g.FillEllipse(brush, dot);

            Color textColor = state == IndicatorState.Error ? Theme.Error : Theme.TextMuted;
            int textLeft = (int)(dot.Right + Dpi(9));
            // The text fills the rest of the width and is cut with an ellipsis when too long.
            TextRenderer.DrawText(g, Text, Theme.Font(9), new Rectangle(textLeft, 0, Width - textLeft, Height),
                textColor,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter |
                TextFormatFlags.NoPadding);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both the timer and the tooltip belong to this control and are disposed with it.
                pulse.Dispose();
                toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

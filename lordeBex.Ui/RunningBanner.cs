/*
 * Session banner for a running game. Start records the title, detail and start time and starts a
 * one-second timer whose ticks only repaint. Each OnPaint draws the accent-bordered card, the
 * status dot, the headline and detail lines, and the elapsed time computed fresh from startedAt.
 * Stop halts the ticking without clearing anything.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace lordeBex.Ui
{
    /// <summary>
    /// Calm banner shown while the game is running: status dot, headline,
    /// a detail line, and the session timer (mm:ss).
    /// </summary>
    internal sealed class RunningBanner : ThemedControl
    {
        private DateTime startedAt;
        /// <summary>
        /// Ticks once a second, and its only handler invalidates, so the clock advances purely
        /// through repainting.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 1000 };

        public RunningBanner()
        {
            BackColor = Theme.Background;
            timer.Tick += (sender, e) => Invalidate();
        }

        /// <summary>The line rendered under the headline.</summary>
        public string Detail { get; set; }

        public void Start(string title, string detail)
        {
            Text = title;
            Detail = detail;
            // Local wall-clock time; the shown clock is its difference from DateTime.Now at each
            // paint.
            startedAt = DateTime.Now;
            timer.Start();
            Invalidate();
        }

        public void Stop()
        {
            // Only the ticking stops; any later repaint still computes the time from startedAt.
            timer.Stop();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            PaintParentBackground(g);
            PrepareGraphics(g);

            // Card.
            using (GraphicsPath card = Theme.RoundedRectangle(
                new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f), Dpi(8)))
            {
                using (var fill = new SolidBrush(Theme.Surface)) g.FillPath(fill, card);
                using (var stroke = new Pen(Theme.Accent, 1)) g.DrawPath(stroke, card);
            }

            // Status dot.
            float dimension = Dpi(10);
            var dot = new RectangleF(Dpi(26), (Height - dimension) / 2f, dimension, dimension);
            using (var brush = new SolidBrush(Theme.Success)) g.FillEllipse(brush, dot);

            // Text starts 18 scaled pixels after the dot.
            int textLeft = (int)(dot.Right + Dpi(18));

            // Headline + detail stacked and vertically centered on the card.
            Font headlineFont = Theme.SemiboldFont(12.5f);
            Font detailFont = Theme.Font(9);
            int lineHeight = TextRenderer.MeasureText(g, "Ag", headlineFont).Height;
            int detailHeight = TextRenderer.MeasureText(g, "Ag", detailFont).Height;
            // Centers the two-line block using "Ag" sample heights, so it doesn't shift with the
            // actual text.
            int textTop = (Height - lineHeight - detailHeight) / 2;

            TextRenderer.DrawText(g, Text, headlineFont,
                new Point(textLeft, textTop), Theme.Text,
                TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            TextRenderer.DrawText(g, Detail, detailFont,
                new Point(textLeft, textTop + lineHeight), Theme.TextMuted,
                TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);

            // Session timer, right-aligned.
            TimeSpan elapsed = DateTime.Now - startedAt;
            // The format switches at one hour, from 59:59 to 1:00:00; 3725 seconds reads 1:02:05.
            string clock = elapsed.TotalHours >= 1
                ? elapsed.ToString("h\\:mm\\:ss")
                : elapsed.ToString("mm\\:ss");
            Font mono = Theme.MonoFont(16);
            Size clockSize = TextRenderer.MeasureText(g, clock, mono,
                Size.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            // The clock's right edge sits 28 scaled pixels in from the card edge, and it is
            // centered vertically.
            TextRenderer.DrawText(g, clock, mono,
                new Point(Width - (int)Dpi(28) - clockSize.Width, (Height - clockSize.Height) / 2),
                Theme.Text,
                TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
        }

        protected override void Dispose(bool disposing)
        {
            // The control owns the timer, so it is disposed here.
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }
}

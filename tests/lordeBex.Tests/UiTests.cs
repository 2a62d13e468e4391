/*
 * Exercises the custom dialog and controls on real forms, under Xvfb. ShowDoing runs a modal form
 * and performs a test action once the form is shown. Press delivers keys straight to a control.
 * Pump runs the message loop so timers fire. Paint renders a control into a bitmap, and Count
 * looks for theme colours in that bitmap. The tests check that dialogs close with the right
 * result, that buttons click on the keyboard, and that indicators and banners paint and animate as
 * their state changes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using lordeBex.Ui;
using Xunit;

namespace lordeBex.Tests
{
	/// <summary>Runs under Xvfb: the controls on real forms.</summary>
	public class UiTests
	{
		/// <summary>Shows the form modally, does the action once it is up, and gives how it closed.</summary>
		static DialogResult ShowDoing(Form form, Action action)
		{
			// If the action never closes the form, this timer sets Abort after ten seconds, so a
			// broken test fails with Abort instead of hanging in ShowDialog.
			using (var giveUp = new Timer { Interval = 10000 })
			{
				giveUp.Tick += (s, e) => { form.DialogResult = DialogResult.Abort; };
				// The timer starts only at Shown, and the action runs inside the modal loop, so
				// the controls have handles and the action can close the form.
				form.Shown += (s, e) => { giveUp.Start(); action(); };
				return form.ShowDialog();
			}
		}

		/// <summary>
		/// A key press as the message loop hands it on: the dialog keys first, then the control.
		/// Xvfb has no window manager to make a form active, so SendKeys has no window to send to.
		/// </summary>
		static void Press(Control control, Keys key)
		{
			var message = Message.Create(control.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
			// PreProcessMessage gets first chance, as the message loop would give it, so dialog
			// keys such as Escape are handled there. If it declines, the protected WndProc is
			// called by reflection so the control sees the key itself.
			if (!control.PreProcessMessage(ref message))
				typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { message });
		}

		/// <summary>
		/// This is a busy loop that processes messages for the given time, so control timers tick
		/// and invalidations are dispatched while the test waits.
		/// </summary>
		static void Pump(int milliseconds)
		{
			var watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < milliseconds)
				Application.DoEvents();
		}

		static Bitmap Paint(Control control)
		{
			// The caller owns and disposes the bitmap, which is sized to the whole control.
			var bitmap = new Bitmap(control.Width, control.Height);
			control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
			return bitmap;
		}

		static NeonButton[] Buttons(Form dialog)
		{
			// Single throws unless the dialog has exactly one Panel, so a change to the dialog's
			// layout fails these tests rather than finding the wrong buttons.
			return dialog.Controls.OfType<Panel>().Single().Controls.OfType<NeonButton>().ToArray();
		}

		[Fact]
		public void MessageDialogClosesWithOkOnItsButtonAndOnEscape()
		{
			using (var dialog = MessageDialog.Create("Title", "Message", MessageKind.Info))
				Assert.Equal(DialogResult.OK, ShowDoing(dialog, () => Buttons(dialog).Single().PerformClick()));
			// Even an Error dialog with its single button is expected to report OK on Escape, not
			// Cancel.
			using (var dialog = MessageDialog.Create("Title", "Message", MessageKind.Error))
				Assert.Equal(DialogResult.OK, ShowDoing(dialog, () => Press(Buttons(dialog).Single(), Keys.Escape)));
		}

		[Fact]
		public void MessageDialogsSecondaryButtonCancelsAndALongMessageGrowsIt()
		{
			using (var dialog = MessageDialog.Create("Title", "Message", MessageKind.Question, "Yes", "No"))
			{
				var no = Buttons(dialog).Single(b => b.Text == "No");
				Assert.Equal(DialogResult.Cancel, ShowDoing(dialog, () => no.PerformClick()));
			}
			// Thirty repetitions make a message that must wrap, so the dialog is expected to grow
			// taller than the one-line dialog.
			using (var shortDialog = MessageDialog.Create("Title", "One line.", MessageKind.Warning))
			using (var longDialog = MessageDialog.Create("Title", string.Join(" ", Enumerable.Repeat("A much longer message.", 30)), MessageKind.Warning))
				Assert.True(longDialog.Height > shortDialog.Height);
		}

		[Fact]
		public void NeonButtonClicksOnSpaceAndEnterButNotWhenDisabled()
		{
			foreach (var key in new[] { Keys.Space, Keys.Enter })
			{
				// A fresh form is needed for each key, because the button's DialogResult closes
				// the form.
				using (var form = new Form())
				{
					var button = new NeonButton { Text = "Play", DialogResult = DialogResult.OK };
					var clicks = 0;
					button.Click += (s, e) => clicks++;
					form.Controls.Add(button);
					Assert.Equal(DialogResult.OK, ShowDoing(form, () => Press(button, key)));
					// Exactly one click shows the key was not handled twice, once by
					// PreProcessMessage and again by WndProc.
					Assert.Equal(1, clicks);
				}
			}
			using (var form = new Form())
			{
				var button = new NeonButton { DialogResult = DialogResult.OK, Enabled = false };
				form.Controls.Add(button);
				// The form is never shown. A disabled button must not pass its DialogResult to the
				// form, so it stays None.
				button.PerformClick();
				Assert.Equal(DialogResult.None, form.DialogResult);
			}
		}

		[Fact]
		public void StatusIndicatorPaintsItsStateAndPulsesOnlyWhileBusy()
		{
			using (var form = new Form { BackColor = Theme.Background })
			{
				var indicator = new StatusIndicator();
				form.Controls.Add(indicator);
				form.Show();
				// The test expects the dot at a scaled 8 pixels from the left, centred vertically.
				var dot = new Point((int)Theme.Scale(8), indicator.Height / 2);
				indicator.Set(IndicatorState.Error, "Host unreachable");
				using (var bitmap = Paint(indicator))
					Assert.Equal(Theme.Error.ToArgb(), bitmap.GetPixel(dot.X, dot.Y).ToArgb());

				indicator.Set(IndicatorState.Ok, "Ready");
				// Two paints 300 ms apart match for Ok, which shows there is no pulse. Busy must
				// differ.
				Assert.Equal(DotColors(indicator, dot)[0], DotColors(indicator, dot)[1]);
				indicator.Set(IndicatorState.Busy, "Checking");
				Assert.NotEqual(DotColors(indicator, dot)[0], DotColors(indicator, dot)[1]);
			}
		}

		/// <summary>The dot's colour on two paints a few pulses apart.</summary>
		static int[] DotColors(StatusIndicator indicator, Point dot)
		{
			using (var first = Paint(indicator))
			{
				Pump(300);
				using (var second = Paint(indicator))
					return new[] { first.GetPixel(dot.X, dot.Y).ToArgb(), second.GetPixel(dot.X, dot.Y).ToArgb() };
			}
		}

		[Fact]
		public void RunningBannerPaintsTitleDetailAndClockUntilStopped()
		{
			using (var form = new Form { ClientSize = new Size(640, 100) })
			{
				var banner = new RunningBanner { Bounds = new Rectangle(0, 0, 640, 100) };
				form.Controls.Add(banner);
				form.Show();

				// Empty strings give a baseline paint. The left 400 px of it must contain no
				// text-coloured pixels.
				banner.Start("", "");
				using (var empty = Paint(banner))
				{
					banner.Start("Game running", "Multiplayer on lan-host");
					using (var painted = Paint(banner))
					{
						var left = new Rectangle(0, 0, 400, 100);
						Assert.Equal(0, Count(empty, left, Theme.Text) + Count(empty, left, Theme.TextMuted));
						Assert.True(Count(painted, new Rectangle(0, 0, 400, 50), Theme.Text) > 0);
						Assert.True(Count(painted, new Rectangle(0, 50, 400, 50), Theme.TextMuted) > 0);
						// The clock is expected at the right edge, from x 500 to 640, in the main
						// text colour.
						Assert.True(Count(painted, new Rectangle(500, 0, 140, 100), Theme.Text) > 0);
					}
				}

				var repaints = 0;
				banner.Invalidated += (s, e) => repaints++;
				Pump(1500);
				Assert.True(repaints > 0);
				banner.Stop();
				// The short pump lets any pending repaint go through before the counter is reset,
				// so after Stop only new timer repaints would be counted.
				Pump(100);
				repaints = 0;
				Pump(1500);
				Assert.Equal(0, repaints);
			}
		}

		/// <summary>Pixels in the area within a small distance of the colour.</summary>
		static int Count(Bitmap bitmap, Rectangle area, Color color)
		{
			var count = 0;
			for (var x = area.Left; x < area.Right; x++)
				for (var y = area.Top; y < area.Bottom; y++)
				{
					var pixel = bitmap.GetPixel(x, y);
					// The distance is summed over R, G and B, and alpha is ignored. This tolerates
					// anti-aliasing: a pixel at 250,250,250 against 255,255,255 is 15 away and
					// counts.
					if (Math.Abs(pixel.R - color.R) + Math.Abs(pixel.G - color.G) + Math.Abs(pixel.B - color.B) < 24)
						count++;
				}
			return count;
		}
	}
}

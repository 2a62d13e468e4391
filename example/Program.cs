// The launcher's part in one window: the profile at start-up, then Play starts the game in the
// folder given as the argument.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using lordeBex.Core;
using lordeBex.Ui;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		var gameDirectory = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
		var legacy = new BgSetIni(Path.Combine(gameDirectory, "bgSet.ini"));
		var store = new ProfileStore(ProfileStore.DefaultRoot);
		var settings = new LauncherSettingsStore(store.Root).Load(legacy);

		var form = new ThemedForm { Text = "lordeBex", ClientSize = new Size(560, 200) };
		var status = new StatusIndicator { Bounds = new Rectangle(16, 16, 528, 24) };
		var play = new NeonButton { Text = "Play", Style = NeonButtonStyle.Primary, Bounds = new Rectangle(16, 56, 160, 40) };
		var banner = new RunningBanner { Bounds = new Rectangle(16, 112, 528, 72), Visible = false };
		form.Controls.AddRange(new Control[] { status, play, banner });

		try
		{
			var profile = ProfileStartup.LoadOrCreate(store, legacy, out var origin);
			status.Set(IndicatorState.Ok, "PlayerID " + profile.PlayerId + " (" + profile.Nickname + "): " + origin);
		}
		catch (ProfileStoreException e)
		{
			status.Set(IndicatorState.Error, e.Message);
		}

		play.Click += (sender, e) =>
		{
			Process game;
			try
			{
				game = GameStart.Start(GameMode.Multiplayer, gameDirectory, new Dictionary<string, string>());
			}
			catch (Win32Exception ex)
			{
				MessageDialog.Show(form, "The game can't be started", ex.Message, MessageKind.Error);
				return;
			}
			play.Enabled = false;
			banner.Visible = true;
			banner.Start("Game running", "Host: " + (string.IsNullOrEmpty(settings.Host) ? "none set" : settings.Host));
			game.EnableRaisingEvents = true;
			game.Exited += (s, exited) => form.BeginInvoke((Action)(() =>
			{
				banner.Stop();
				banner.Visible = false;
				play.Enabled = true;
				MessageDialog.Show(form, "The game has ended", "It exited with code " + game.ExitCode + ".", MessageKind.Info);
			}));
		};

		Application.Run(form);
	}
}

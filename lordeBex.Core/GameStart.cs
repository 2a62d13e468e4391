using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace lordeBex.Core
{
	/// <summary>
	/// Start the game: environment, then ShellExecute of the executable in its own folder.
	/// </summary>
	public static class GameStart
	{
		public const string SinglePlayerExe = "iw4sp.exe";
		public const string MultiplayerExe = "iw4mp.exe";

		public static ProcessStartInfo CreateStartInfo(GameMode mode, string gameDirectory)
		{
			// Any mode other than Multiplayer starts single player.
			var executable = mode == GameMode.Multiplayer ? MultiplayerExe : SinglePlayerExe;
			return new ProcessStartInfo(Path.Combine(gameDirectory, executable), "")
			{
				WorkingDirectory = gameDirectory,
				UseShellExecute = true
			};
		}

		public static Process Start(GameMode mode, string gameDirectory, IDictionary<string, string> environment)
		{
			// Set on this process first, so the game started through the shell inherits it.
			GameEnvironment.ApplyToCurrentProcess(environment);
			return Process.Start(CreateStartInfo(mode, gameDirectory));
		}
	}
}

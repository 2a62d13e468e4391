using System;
using System.Collections.Generic;
using System.IO;
using lordeBex.Core;
using Xunit;

namespace lordeBex.Tests
{
	public class GameTests
	{
		[Fact]
		public void ResolveTakesTheFirstFolderThatHoldsTheMultiplayerGame()
		{
			using (var dir = new TempFolder())
			{
				dir.Write(Path.Combine("launcher", "iw4sp.exe"), "");
				dir.Write(Path.Combine("saved", "iw4mp.exe"), "");
				Assert.Equal(dir.Combine("saved"), GameLocator.Resolve(dir.Combine("launcher"), dir.Combine("saved")));
			}
		}

		[Fact]
		public void OnlyAMultiplayerExecutableMakesAGameFolder()
		{
			using (var dir = new TempFolder())
			{
				dir.Write(Path.Combine("legacy", GameExecutable.LegacyNames(GameExeKind.Multiplayer)[0]), "");
				dir.Write(Path.Combine("single", "iw4sp.exe"), "");
				dir.Write(Path.Combine("single", GameExecutable.LegacyNames(GameExeKind.SinglePlayer)[0]), "");
				Assert.True(GameLocator.IsGameDirectory(dir.Combine("legacy")));
				Assert.False(GameLocator.IsGameDirectory(dir.Combine("single")));
				Assert.False(GameLocator.IsGameDirectory(" "));
				Assert.False(GameLocator.IsGameDirectory("bad\0path"));
			}
		}

		[Fact]
		public void ParseLibraryFoldersTakesOnlyPaths()
		{
			var vdf = "\"libraryfolders\"\n{\n\t\"contentstatsid\"\t\"123\"\n\t\"1\"\n\t{\n\t\t\"path\"\t\t\"D:\\\\SteamLibrary\"\n\t}\n"
				+ "\t\"2\"\t\t\"E:\\\\Games\"\n\t\"3\"\t\t\"12345\"\n\t\"path\"\t\"\\\\\\\\server\\\\share\"\n}\n";
			Assert.Equal(new[] { @"D:\SteamLibrary", @"E:\Games", @"\\server\share" }, GameLocator.ParseLibraryFolders(vdf));
		}

		[Fact]
		public void StartRunsTheModesExecutableInTheGameFolderWithTheEnvironment()
		{
			using (var dir = new TempFolder())
			{
				var game = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "game.exe");
				File.Copy(game, dir.Combine(GameStart.MultiplayerExe));
				File.Copy(game, dir.Combine(GameStart.SinglePlayerExe));

				using (var process = GameStart.Start(GameMode.Multiplayer, dir.Path,
					new Dictionary<string, string> { { "LORDEBEX_TEST", "multiplayer" } }))
					Assert.True(process.WaitForExit(30000));
				var log = File.ReadAllText(dir.Combine("started.log"));
				Assert.Contains("started iw4mp.exe in " + dir.Path, log);
				Assert.Contains("LORDEBEX_TEST=multiplayer", log);

				using (var process = GameStart.Start(GameMode.SinglePlayer, dir.Path, new Dictionary<string, string>()))
					Assert.True(process.WaitForExit(30000));
				Assert.Contains("started iw4sp.exe in " + dir.Path, File.ReadAllText(dir.Combine("started.log")));
			}
		}
	}
}

/*
 * Tests for profile startup, the profile store, nickname and player-ID rules, launcher settings,
 * and the two bridges that copy a host or profile into bgSet.ini and into the private-match menu.
 * Each filesystem test runs inside a TempFolder that is disposed when its using block ends.
 * Fixtures are written with dir.Write, and stores are pointed at paths inside that folder.
 * FixedGenerator replaces randomness with preset 32-bit values, so the tests can assert generated
 * IDs exactly.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using lordeBex.Core;
using Xunit;

namespace lordeBex.Tests
{
	public class ProfileTests
	{
		[Fact]
		public void StartupTakesOverBgSetIniThenReusesTheActiveProfile()
		{
			using (var dir = new TempFolder())
			{
				// The key is spelled "gameid" in lowercase here, and the test still expects it to
				// be read. The store root is a "root" subfolder that does not exist yet.
				var ini = new BgSetIni(dir.Write("bgSet.ini", "Nickname=Ghost\r\ngameid=123456789\r\n"));
				var store = new ProfileStore(dir.Combine("root"));

				var profile = ProfileStartup.LoadOrCreate(store, ini, out var origin);
				Assert.Equal(ProfileOrigin.MigratedFromBgSetIni, origin);
				Assert.Equal(123456789, profile.PlayerId);
				Assert.Equal("Ghost", profile.Nickname);
				Assert.Equal("123456789", profile.LegacyGameId);
				Assert.Equal(PlayerProfile.SourceBgSetIni, profile.Source);

				// The first call made the migrated profile active, so this second call with the
				// same ini reports Existing and returns the stored active profile.
				var again = ProfileStartup.LoadOrCreate(store, ini, out origin);
				Assert.Equal(ProfileOrigin.Existing, origin);
				Assert.Equal(123456789, again.PlayerId);
			}
		}

		[Fact]
		public void StartupGeneratesAnIdForAnUnusableGameIdAndMakesItActive()
		{
			using (var dir = new TempFolder())
			{
				var store = new ProfileStore(dir.Path);
				// GameID -42 is not a usable ID, so a fresh one is drawn. The raw text is still
				// kept as LegacyGameId, and the new profile becomes the current one.
				var profile = ProfileStartup.LoadOrCreate(store,
					new BgSetIni(dir.Write("bgSet.ini", "Nickname=Ghost\nGameID=-42\n")), out var origin);

				Assert.Equal(ProfileOrigin.Generated, origin);
				Assert.InRange(profile.PlayerId, PlayerId.NewIdMin, PlayerId.NewIdMaxExclusive - 1);
				Assert.Equal("-42", profile.LegacyGameId);
				Assert.Equal(PlayerProfile.SourceGenerated, profile.Source);
				Assert.Equal(profile.PlayerId, store.LoadCurrent().PlayerId);
			}
		}

		[Fact]
		public void StartupReusesAProfileStoredUnderTheLegacyIdWithoutOverwritingIt()
		{
			using (var dir = new TempFolder())
			{
				var store = new ProfileStore(dir.Path);
				// The profile is saved under 555 but is not made current.
				store.Save(ProfileStore.NewProfile(555, "Stored", PlayerProfile.SourceManual));

				var profile = ProfileStartup.LoadOrCreate(store,
					new BgSetIni(dir.Write("bgSet.ini", "Nickname=Other\nGameID=555\n")), out var origin);

				// The origin still reports a migration, but the stored nickname "Stored" wins over
				// the ini's "Other", and profile 555 becomes current.
				Assert.Equal(ProfileOrigin.MigratedFromBgSetIni, origin);
				Assert.Equal("Stored", profile.Nickname);
				Assert.Equal(555, store.LoadCurrent().PlayerId);
			}
		}

		[Fact]
		public void AnUnusableActiveProfileRecordThrows()
		{
			using (var dir = new TempFolder())
			{
				var store = new ProfileStore(dir.Path);
				// This ini path names a file that is never written.
				var ini = new BgSetIni(dir.Combine("bgSet.ini"));
				// Writes the active-profile record directly. Text that is not an ID must throw
				// instead of falling back to the ini.
				dir.Write("current-profile", "not an id");
				Assert.Throws<ProfileStoreException>(() => ProfileStartup.LoadOrCreate(store, ini, out _));
				// A record naming a profile that isn't there.
				store.SetCurrent(777);
				Assert.Throws<ProfileStoreException>(() => ProfileStartup.LoadOrCreate(store, ini, out _));
			}
		}

		[Fact]
		public void SwitchToKeepsAStoredNicknameAndListsEveryProfile()
		{
			using (var dir = new TempFolder())
			{
				var store = new ProfileStore(dir.Path);
				var first = store.CreateGenerated("First");

				// Switching to an existing profile keeps its stored nickname and ignores the one
				// passed in.
				Assert.Equal("First", store.SwitchTo(first.PlayerId, "Renamed").Nickname);
				Assert.Equal(first.PlayerId, store.LoadCurrent().PlayerId);
				// Switching to an unknown ID creates that profile with the manual source and makes
				// it current.
				var manual = store.SwitchTo(1234, "Manual");
				Assert.Equal(PlayerProfile.SourceManual, manual.Source);
				Assert.Equal(1234, store.LoadCurrent().PlayerId);

				// A folder whose name is not an ID must be skipped by ListProfileIds. The list is
				// sorted before comparing because its order is not asserted.
				Directory.CreateDirectory(Path.Combine(store.ProfilesDirectory, "not-an-id"));
				var ids = store.ListProfileIds();
				ids.Sort();
				Assert.Equal(new[] { 1234, first.PlayerId }, ids);
			}
		}

		[Fact]
		public void CreateGeneratedSkipsAnIdThatIsTaken()
		{
			using (var dir = new TempFolder())
			{
				var store = new ProfileStore(dir.Path);
				store.Save(ProfileStore.NewProfile(PlayerId.NewIdMin, "Taken", PlayerProfile.SourceManual));
				// Raw 0 gives the lowest ID, which is taken; raw 1 the next.
				var profile = store.CreateGenerated("New", "", new FixedGenerator(0, 1));
				Assert.Equal(PlayerId.NewIdMin + 1, profile.PlayerId);
				Assert.Null(profile.LegacyGameId);
			}
		}

		[Fact]
		public void LoadRejectsAnotherPlayerIdOrANewerSchema()
		{
			using (var dir = new TempFolder())
			{
				var store = new ProfileStore(dir.Path);
				// The folder is named 100 but the file says 200, so Load compares the folder name
				// with the stored ID. Schema 2 is rejected as newer, and the malformed file at 400
				// also throws.
				dir.Write(Path.Combine("profiles", "100", "profile.json"), "{\"schemaVersion\":1,\"playerId\":200,\"nickname\":\"A\"}");
				dir.Write(Path.Combine("profiles", "300", "profile.json"), "{\"schemaVersion\":2,\"playerId\":300,\"nickname\":\"A\"}");
				dir.Write(Path.Combine("profiles", "400", "profile.json"), "{ not json");

				Assert.Contains("contains PlayerID 200", Assert.Throws<ProfileStoreException>(() => store.Load(100)).Message);
				Assert.Contains("newer", Assert.Throws<ProfileStoreException>(() => store.Load(300)).Message);
				Assert.Throws<ProfileStoreException>(() => store.Load(400));
				// A profile folder that does not exist gives null instead of an exception.
				Assert.Null(store.Load(500));
			}
		}

		[Fact]
		public void NicknameRules()
		{
			Assert.Null(Nickname.Validate("Ghost"));
			// Exactly MaxLength characters passes and MaxLength + 1 fails. Null and "ab" both hit
			// the length rule, a non-ASCII letter fails the character rule, and a leading space
			// fails the edge rule.
			Assert.Null(Nickname.Validate(new string('x', Nickname.MaxLength)));
			Assert.Contains("at least", Nickname.Validate(null));
			Assert.Contains("at least", Nickname.Validate("ab"));
			Assert.Contains("at most", Nickname.Validate(new string('x', Nickname.MaxLength + 1)));
			Assert.Contains("only contain", Nickname.Validate("G\u00e4st"));
			Assert.Contains("start or end", Nickname.Validate(" Ghost"));
		}

		[Fact]
		public void PlayerIdRules()
		{
			// 0xFFFFFFFF lies past the last whole range and is drawn again.
			Assert.Equal(2050000001, PlayerId.Generate(new FixedGenerator(uint.MaxValue, 150000000)));
			Assert.Equal(PlayerId.NewIdMaxExclusive - 1, PlayerId.Generate(new FixedGenerator(99999998)));

			// Surrounding whitespace and leading zeros are accepted, so " 007\n" parses as 7.
			Assert.True(PlayerId.TryParse(" 007\n", out var id));
			Assert.Equal(7, id);
			// Rejected inputs are null, empty, zero, any sign, a value past int range and trailing
			// letters. The out value is reset to 0 each time.
			foreach (var text in new[] { null, "", "0", "-1", "+5", "4294967295", "12a" })
			{
				Assert.False(PlayerId.TryParse(text, out id));
				Assert.Equal(0, id);
			}
		}

		[Fact]
		public void SettingsRoundTripAndFallBackToTheLegacyHost()
		{
			using (var dir = new TempFolder())
			{
				var legacy = new BgSetIni(dir.Write("bgSet.ini", "Host=legacy-host\n"));
				var store = new LauncherSettingsStore(dir.Combine("root"));
				// No settings file exists yet, so the host comes from the legacy ini.
				Assert.Equal("legacy-host", store.Load(legacy).Host);

				// UpdateCheck = false reads back as UpdateCheckEnabled false.
				store.Save(new LauncherSettings { Host = "saved-host", GameDirectory = @"C:\Games\MW2", UpdateCheck = false, LatestVersion = "1.2" });
				var loaded = store.Load(legacy);
				Assert.Equal("saved-host", loaded.Host);
				Assert.Equal(@"C:\Games\MW2", loaded.GameDirectory);
				Assert.False(loaded.UpdateCheckEnabled);
				Assert.Equal("1.2", loaded.LatestVersion);

				// A malformed file, schema 2 and schema 0 all fall back to defaults with the
				// legacy host, so the saved GameDirectory is lost.
				foreach (var content in new[] { "{ broken", "{\"schemaVersion\":2,\"host\":\"newer\"}", "{\"schemaVersion\":0,\"host\":\"older\"}" })
				{
					File.WriteAllText(store.Path, content);
					var fallback = store.Load(legacy);
					Assert.Equal("legacy-host", fallback.Host);
					Assert.Null(fallback.GameDirectory);
				}
			}
		}

		[Fact]
		public void LegacyBridgeMirrorsTheProfileIntoBgSetIni()
		{
			using (var dir = new TempFolder())
			{
				var path = dir.Write("bgSet.ini", "host=old\nLanguage=english\n");
				var profile = ProfileStore.NewProfile(2050000001, "Ghost", PlayerProfile.SourceGenerated);

				Assert.True(LegacyBridge.TryWrite(new BgSetIni(path), "lan-host", profile, out var failedKey, out var win32Error));
				Assert.Null(failedKey);
				var ini = new BgSetIni(path);
				Assert.Equal("lan-host", ini.Host);
				Assert.Equal("Ghost", ini.Nickname);
				Assert.Equal("2050000001", ini.GameId);
				// The lowercase "host" line is rewritten in place as "Host" and unrelated keys
				// stay put. Nickname and then GameID are appended in that order.
				Assert.Equal(new[] { "Host=lan-host", "Language=english", "Nickname=Ghost", "GameID=2050000001" }, File.ReadAllLines(path));

				var missing = new BgSetIni(dir.Combine("created.ini"));
				// A missing ini file is created, and a null host is stored as an empty string.
				Assert.True(LegacyBridge.TryWrite(missing, null, profile, out _, out _));
				Assert.Equal("", missing.Host);
			}
		}

		[Fact]
		public void LegacyBridgeReportsTheKeyThatCannotBeWritten()
		{
			using (var dir = new TempFolder())
			{
				var profile = ProfileStore.NewProfile(2050000001, "Ghost", PlayerProfile.SourceGenerated);
				// Using the folder itself as the ini path makes the first write, Host, fail.
				// TryWrite returns false, names that key and reports a nonzero Win32 error.
				Assert.False(LegacyBridge.TryWrite(new BgSetIni(dir.Path), "lan-host", profile, out var failedKey, out var win32Error));
				Assert.Equal("Host", failedKey);
				Assert.NotEqual(0, win32Error);
				Assert.Null(new BgSetIni(dir.Path).Host);
			}
		}

		[Fact]
		public void MenuBridgePointsTheJoinButtonAtTheHost()
		{
			using (var dir = new TempFolder())
			{
				var menu = dir.Write(Path.Combine("bgData", "ui_mp", "menu_bg_private.menu"),
					"itemDef {\r\n  MENU_CHOICE_BUTTON_VIS(1, button_2, \"Connect to old\", exec \"connect old\";, 1)\r\n}\r\n");

				// The host's surrounding spaces are trimmed. Both the button label and the connect
				// command are rewritten, and CRLF line endings are kept.
				Assert.Equal(MenuBridgeResult.Updated, MenuBridge.Write(dir.Path, " lan-host "));
				Assert.Equal("itemDef {\r\n  MENU_CHOICE_BUTTON_VIS(1, button_2, \"Connect to lan-host\", exec \"connect lan-host\";, 1)\r\n}\r\n",
					File.ReadAllText(menu));
				// Writing the same host again reports Unchanged. A host containing a quote and a
				// semicolon is refused as NoHost, the same as null.
				Assert.Equal(MenuBridgeResult.Unchanged, MenuBridge.Write(dir.Path, "lan-host"));
				Assert.Equal(MenuBridgeResult.NoHost, MenuBridge.Write(dir.Path, "host\";quit"));
				Assert.Equal(MenuBridgeResult.NoHost, MenuBridge.Write(dir.Path, null));

				// A menu without the join button, or no menu file at all, reports NoMenu.
				File.WriteAllText(menu, "itemDef { }");
				Assert.Equal(MenuBridgeResult.NoMenu, MenuBridge.Write(dir.Path, "lan-host"));
				File.Delete(menu);
				Assert.Equal(MenuBridgeResult.NoMenu, MenuBridge.Write(dir.Path, "lan-host"));
			}
		}

		/// <summary>Hands out the given 32-bit values in turn.</summary>
		sealed class FixedGenerator : RandomNumberGenerator
		{
			/// <summary>
			/// The preset values are consumed in order, and next is the index of the one to hand
			/// out.
			/// </summary>
			readonly uint[] values;
			int next;

			public FixedGenerator(params uint[] values)
			{
				this.values = values;
			}

			/// <summary>
			/// Each call copies the next value's four bytes, in BitConverter's platform byte order,
			/// to the start of data. A call after the last value throws IndexOutOfRangeException,
			/// so each test must supply as many values as draws are made.
			/// </summary>
			public override void GetBytes(byte[] data)
			{
				BitConverter.GetBytes(values[next++]).CopyTo(data, 0);
			}
		}
	}
}

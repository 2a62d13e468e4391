/*
 * Tests the update check end to end. A one-shot HttpListener on loopback answers FetchAsync, so
 * the tests cover the request header, the status code and size handling. Parse is checked for
 * schema validation. Version text is checked for parsing and numeric comparison. IsDue is checked
 * for deciding from a stored timestamp whether another check should run.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using lordeBex.Core;
using Xunit;

namespace lordeBex.Tests
{
	public class UpdateCheckTests
	{
		/// <summary>Serves one answer on 127.0.0.1 and gives the feed that FetchAsync read from it.</summary>
		static async Task<UpdateFeed> FetchFrom(int status, string body)
		{
			var url = "http://127.0.0.1:" + TempFolder.FreePort() + "/feed.json";
			using (var listener = new HttpListener())
			{
				// HttpListener prefixes must end in a slash, so dropping the file name leaves the
				// server root.
				listener.Prefixes.Add(url.Replace("feed.json", ""));
				listener.Start();
				// The fetch starts before the listener waits, and is awaited only after the reply
				// is closed. The User-Agent is expected to be the product name followed by the
				// version passed in.
				var fetch = UpdateCheck.FetchAsync(url, new Version(1, 0), TimeSpan.FromSeconds(10));
				var context = await listener.GetContextAsync();
				Assert.Equal("lordeBex/1.0", context.Request.UserAgent);
				context.Response.StatusCode = status;
				var bytes = Encoding.UTF8.GetBytes(body);
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
				return await fetch;
			}
		}

		[Fact]
		public async Task FetchReadsTheFeedsVersion()
		{
			var feed = await FetchFrom(200, "{\"schema\":1,\"latest\":{\"version\":\"v1.2.3\"},\"extra\":true}");
			Assert.Equal(new Version(1, 2, 3), feed.Latest);
		}

		[Fact]
		public async Task FetchGivesNullForAnErrorStatusOrAnOversizedFeed()
		{
			Assert.Null(await FetchFrom(404, "{\"schema\":1,\"latest\":{\"version\":\"1.2\"}}"));
			// The body is padded with 64 KiB of spaces. Its JSON is otherwise valid, so only the
			// size makes FetchAsync give null.
			Assert.Null(await FetchFrom(200, "{\"schema\":1,\"latest\":{\"version\":\"1.2\"},\"pad\":\"" + new string(' ', 64 * 1024) + "\"}"));
		}

		[Fact]
		public void ParseAcceptsOnlySchemaOneFeeds()
		{
			Assert.Null(UpdateCheck.Parse(Encoding.UTF8.GetBytes("{\"schema\":2,\"latest\":{\"version\":\"1.2\"}}")));
			Assert.Null(UpdateCheck.Parse(Encoding.UTF8.GetBytes("{\"latest\":{\"version\":\"1.2\"}}")));
			Assert.Null(UpdateCheck.Parse(Encoding.UTF8.GetBytes("{\"schema\":1,\"latest\":{\"version\":\"soon\"}}")));
			Assert.Null(UpdateCheck.Parse(Encoding.UTF8.GetBytes("not json")));
			// A schema-1 feed without latest still parses, but its Latest is null.
			Assert.Null(UpdateCheck.Parse(Encoding.UTF8.GetBytes("{\"schema\":1}")).Latest);
		}

		[Fact]
		public void VersionsParseAndCompareByComponent()
		{
			// Surrounding whitespace and a lowercase v prefix are accepted. One component, an
			// uppercase V, or five components are rejected.
			Assert.Equal(new Version(0, 3), UpdateCheck.ParseVersion(" v0.3\n"));
			Assert.Null(UpdateCheck.ParseVersion("1"));
			Assert.Null(UpdateCheck.ParseVersion("V1.0"));
			Assert.Null(UpdateCheck.ParseVersion("1.2.3.4.5"));

			// Components compare as numbers, so 0.10 is newer than 0.9.
			Assert.True(UpdateCheck.IsNewer(new Version(0, 10), new Version(0, 9)));
			Assert.False(UpdateCheck.IsNewer(new Version(1, 0), new Version(1, 0, 0)));
			Assert.False(UpdateCheck.IsNewer(new Version(1, 0, 0, 1), new Version(1, 0, 1)));
			Assert.False(UpdateCheck.IsNewer(null, new Version(1, 0)));
		}

		[Fact]
		public void ACheckIsDueAfterADayOrWithoutAUsableTime()
		{
			var now = new DateTime(2026, 12, 15, 12, 0, 0, DateTimeKind.Utc);
			Assert.False(UpdateCheck.IsDue(UpdateCheck.FormatTime(now.AddHours(-23)), now));
			Assert.True(UpdateCheck.IsDue(UpdateCheck.FormatTime(now.AddHours(-24)), now));
			Assert.True(UpdateCheck.IsDue(UpdateCheck.FormatTime(now.AddMinutes(5)), now));
			// The offset is honoured: 13:00 at +02:00 is 11:00 UTC, one hour before now, so no
			// check is due.
			Assert.False(UpdateCheck.IsDue("2026-12-15T13:00:00.0000000+02:00", now));
			// Unparseable text, null and a time in the future all count as due, so a bad stored
			// time never blocks checks.
			Assert.True(UpdateCheck.IsDue("yesterday", now));
			Assert.True(UpdateCheck.IsDue(null, now));
		}
	}
}

/*
 * Checks, without playing, the pieces the other tests rely on. The server speaks the game's
 * encrypted protocol with a fresh result each time, and AES round trips. SimilarTo matches
 * camel-case initials, and package validity needs a code. Leaderboards parse rows and their own
 * rank, and enums round trip. Berp starts and settles at the right values, and ScrollListener
 * reports the end of a list once.
 */
using System.Collections.Generic;
using System.Net.Http;
using Data;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Xunit;

namespace Game.Tests
{
	// The rules the jobs rest on: the server protocol, package validity, leaderboard parsing, enum round trips, curves, paging.
	public class RulesTests
	{
		[Fact]
		public void ServerAnswersInTheGamesProtocolWithAFreshIvEachTime()
		{
			// Port 0 picks any free port. The finally block stops the server even when an assert
			// fails.
			var server = GameServer.Server.Start(0);
			try
			{
				using (var http = new HttpClient())
				{
					// A request is an empty JSON object, AES-encrypted with the game key, then
					// Base64-encoded and posted as the "request" form field.
					var request = Base64.Encode(AES.Encrypt(MiniJSON.Json.Serialize(new Dictionary<string, object>()), Config.SUPERFUN_KEY));
					string Post() => http.PostAsync(server.Url + "api/versionCheckUrl/device1", new FormUrlEncodedContent(new Dictionary<string, string> { { "request", request } })).Result.Content.ReadAsStringAsync().Result;
					string first = Post(), second = Post();
					// Identical requests must give different ciphertexts.
					Assert.NotEqual(first, second);
					var answer = (Dictionary<string, object>)MiniJSON.Json.Deserialize(AES.Decrypt(Base64.Decode(second), Config.SUPERFUN_KEY));
					// Status 1 and a version equal to Config.version are what the game needs to go
					// on past its version check.
					Assert.Equal(1, answer.Field<int>("status"));
					Assert.Equal(int.Parse(Config.version), answer.Field<int>("version"));
				}
			}
			finally { server.Stop(); }
		}

		[Fact]
		public void DecryptGivesBackWhatEncryptSealed()
		{
			// The samples are a JSON object, a text of exactly one 16-byte AES block, and
			// non-ASCII text.
			foreach (var text in new[] { "{\"a\":1}", "0123456789abcdef", "Rp 59.000 é" })
				Assert.Equal(text, AES.Decrypt(AES.Encrypt(text, Config.SUPERFUN_KEY), Config.SUPERFUN_KEY));
		}

		[Fact]
		public void SimilarToMatchesCamelCaseInitials()
		{
			// Each letter must be the start of a camel-case word: c-ategory S-creen, D-aily
			// P-ackage S-creen.
			Assert.True("categoryScreen".SimilarTo("cs"));
			Assert.True("DailyPackageScreen".SimilarTo("dps"));
			Assert.False("DailyPackageScreen".SimilarTo("dx"));
		}

		[Fact]
		public void OnlyEntriesWithACodeAreValidPackages()
		{
			// A code makes an entry valid even with the coin given as a string. An entry without a
			// code, or null, is not valid.
			Assert.True(new PackageList(new Dictionary<string, object> { { "code", "D1" }, { "coin", "5" } }).isValid);
			Assert.False(new PackageList(new Dictionary<string, object> { { "multiplier", 2 } }).isValid);
			Assert.False(new PackageList(null).isValid);
		}

		[Fact]
		public void LeaderboardsReadRowsAndTheOwnRank()
		{
			var row = new Dictionary<string, object> { { "player_id", "7" }, { "name", "Sari" }, { "points", 120L }, { "rank", 2L }, { "gender", "female" } };
			// The list holds a row and a string. Only the row becomes an entry.
			var json = new Dictionary<string, object> { { "list", new List<object> { row, "not a row" } }, { "me", row } };
			var board = new Leaderboard.PersonalBoard(json);
			Assert.Single(board.Entries);
			Assert.Equal(120, board.Entries[0].Points);
			Assert.Equal(Gender.Female, board.Me.Gender);
			// Read as a daily board under "nearby", the same JSON gives no entries but still gives
			// the own rank.
			var daily = new Data.DailyLeaderboard.DailyPersonalBoard(json, "nearby");
			Assert.Null(daily.Entries);
			Assert.Equal(2, daily.Me.Rank);
			// Counts arrive as longs and are read as ints.
			var area = new Leaderboard.AreaBoard(new Dictionary<string, object> { { "list", new List<object> { new Dictionary<string, object> { { "code", "JK" }, { "players", 3L } } } }, { "rank", 4L } });
			Assert.Equal(3, area.Entries[0].Players);
			Assert.Equal(4, area.Rank);
		}

		[Fact]
		public void GenderAndLanguageRoundTrip()
		{
			foreach (var g in new[] { Gender.Male, Gender.Female, Gender.Unspecified })
				Assert.Equal(g, g.ToGenderString().ToGenderEnum());
			// An unknown gender string maps to Unspecified.
			Assert.Equal(Gender.Unspecified, "other".ToGenderEnum());
			foreach (var l in new[] { Language.English, Language.Indonesian })
				Assert.Equal(l, l.ToCodeString().ToLanguageEnum());
		}

		[Fact]
		public void BerpStartsAtStartAndSettlesOnEnd()
		{
			// Berp gives the start at 0 and the end at 1, and past 1 it stays at the end.
			Assert.Equal(2f, Mathfx.Berp(2f, 10f, 0f), 3);
			Assert.Equal(10f, Mathfx.Berp(2f, 10f, 1f), 3);
			Assert.Equal(10f, Mathfx.Berp(2f, 10f, 5f), 3);
		}

		[Fact]
		public void ScrollListenerTellsOnceWhenTheListReachesItsEnd()
		{
			// The engine is reset before and after, so objects from other tests don't run in these
			// frames.
			EngineLoop.Reset();
			var view = new GameObject("view");
			var scroll = view.AddComponent<ScrollRect>();
			var listener = view.AddComponent<ScrollListener>();
			scroll.verticalNormalizedPosition = 1f;
			EngineLoop.RunFrame();
			Assert.False(listener.isEndOfList);
			scroll.verticalNormalizedPosition = 0f;
			EngineLoop.RunFrame();
			// The flag is set only on the frame the list reaches its end and clears on the next
			// one, though the position stays at 0.
			Assert.True(listener.isEndOfList);
			EngineLoop.RunFrame();
			Assert.False(listener.isEndOfList);
			EngineLoop.Reset();
		}
	}
}

/*
 * Runs the versus match flow end to end against a BackendServer on a free loopback port; xUnit
 * builds a new instance per test, so each test gets its own server, temp data folder, fetched
 * token and emptied cache. Commands answer asynchronously, so each helper starts a call and then
 * Pump drives manager.Update, which pumps the commands, until the callback has fired. Send, List,
 * Reply and Remove pick the acting player through BeLordConfig.editorTestPlayerName, while
 * FB.UserId stays player2. Parallel runs are turned off because the cache, FB, Time and the
 * Instance fields are static and shared by all tests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The classes joined as the example joins them, against the backend stand-in started in-process.
/// </summary>
public class MatchJobsTests : IDisposable
{
	readonly BackendServer server;
	readonly GameObject game = new GameObject();
	readonly BlackLordInfo info;
	readonly BeLordConfig config;
	readonly VersusMatchDataManager manager;

	public MatchJobsTests()
	{
		// The port is found free and released at once, so the server binds it a moment later.
		string url = "http://127.0.0.1:" + FreePort() + "/";
		server = new BackendServer(url);
		server.Start();
		// Each test writes VersusMatchList.json into its own new temp folder, so it does not read
		// files left by other tests.
		Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		FB.UserId = "player2";
		info = game.AddComponent<BlackLordInfo>();
		info.url = url;
		info.timeout = 60;
		manager = game.AddComponent<VersusMatchDataManager>();
		config = game.AddComponent<BeLordConfig>();
		// Awake must come before Start, because Start calls GetPlayerId, which reads
		// VersusMatchDataManager.Instance to find BeLordConfig.
		info.Awake();
		manager.Awake();
		// Clears the static list that an earlier test left in memory and sets fromServer back to
		// false.
		VersusMatchListDataCache.ResetCache();
		manager.Start();
		// The commands that the tests send carry the token that OnGetTokenResponse stores, so the
		// constructor waits for that request to finish first.
		Pump(() => !CmdGetToken.IsWaiting());
	}

	public void Dispose()
	{
		server.Stop();
	}

	static int FreePort()
	{
		// Port 0 lets the system pick a free loopback port, which is read back from LocalEndpoint
		// before the listener stops.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>
	/// Runs frames of 50 ms of game time until done.
	/// </summary>
	void Pump(Func<bool> done, Action frame = null)
	{
		// At most 3000 frames, which is 150 seconds of game time and at least 15 seconds of real
		// sleep; the Assert after the loop fails a test whose callback never fired.
		for (int i = 0; i < 3000 && !done(); ++i)
		{
			Time.deltaTime = 0.05f;
			// Game time moves a fixed 50 ms each frame, however long the sleep really took, so
			// IsCacheValid and every other check on realtimeSinceStartup count frames.
			Time.realtimeSinceStartup += Time.deltaTime;
			manager.Update();
			frame?.Invoke();
			// The sleep gives the HTTP request's task time to finish between frames.
			Thread.Sleep(5);
		}
		Assert.True(done());
	}

	string Send(string from, string to)
	{
		// GetPlayerId prefers this name over the signed-in id, so it decides who sends.
		config.editorTestPlayerName = from;
		VersusMatchData match = new VersusMatchData { ReceiverId = to, VersusId = "v1", Seed = 7, SenderEndTimeMs = 5000, SenderRetries = 2 };
		match.SetSenderDescription(new GhostAvatarDescription { AvatarId = 4 });
		match.SetSenderPath(new[] { new GhostRecordedPosition { TimeMs = 100, Position = new Vector3(1, 2, 3) } });
		bool? done = null;
		// done is true only when the call succeeded and the callback's id is the one written back
		// into match.MatchId.
		VersusMatchDataManager.SendMatchToServer(match, (res, id) => done = res && id == match.MatchId);
		Pump(() => done != null);
		Assert.True(done);
		return match.MatchId;
	}

	VersusMatchListData List(string player)
	{
		config.editorTestPlayerName = player;
		VersusMatchListData list = null;
		// On failure the callback gets null, so the loop runs out and Pump's Assert fails the
		// test.
		VersusMatchDataManager.GetMatchesList((res, matches) => list = matches);
		Pump(() => list != null);
		return list;
	}

	bool Reply(VersusMatchData match)
	{
		// The reply is sent as whoever editorTestPlayerName names at that moment, which is player2
		// after PlayReceived.
		bool? done = null;
		VersusMatchDataManager.SendMatchReplyToServer(match, res => done = res);
		Pump(() => done != null);
		return done.Value;
	}

	bool Remove(VersusMatchData match)
	{
		bool? done = null;
		VersusMatchDataManager.RemoveFinishedMatches(new[] { match }, res => done = res);
		Pump(() => done != null);
		return done.Value;
	}

	/// <summary>
	/// The receiver's cached match, played out with a result slower than the sender's.
	/// </summary>
	VersusMatchData PlayReceived(string id)
	{
		// List returns the cached object, so this match is the very entry that Reply later moves
		// between the lists.
		VersusMatchData match = List("player2").ReceivedMatches.Find(x => x.MatchId == id);
		// 6000 ms against the sender's 5000 ms, with equal retries, makes the sender the winner,
		// as the reply test checks.
		match.ReceiverEndTimeMs = 6000;
		match.ReceiverRetries = 2;
		return match;
	}

	[Fact]
	public void SentMatchGetsItsIdAndTheReceiverListsIt()
	{
		string id = Send("player1", "player2");

		Assert.NotEqual(VersusMatchData.TEMP_MATCH_ID, id);
		VersusMatchListData list = List("player2");
		// GetMatchesList hands back the stored object itself, and SetMatchesList has marked it as
		// fresh from the server.
		Assert.Same(list, VersusMatchListDataCache.GetMatchesList());
		Assert.True(VersusMatchListDataCache.IsCacheValid());
		VersusMatchData match = Assert.Single(list.ReceivedMatches);
		Assert.Equal(new[] { id, "player1", "v1" }, new[] { match.MatchId, match.SenderId, match.VersusId });
		// The list answer leaves descriptions out; they come only through
		// GetReceivedMatchesDescriptions.
		Assert.False(match.HasDescription());
		// A match is received only by its ReceiverId, so the sender does not see it among its own
		// received matches.
		Assert.Empty(List("player1").ReceivedMatches);
	}

	[Fact]
	public void DescriptionsBringSeedAvatarAndPath()
	{
		string id = Send("player1", "player2");
		List("player2");

		VersusMatchData[] matches = null;
		VersusMatchDataManager.GetReceivedMatchesDescriptions((res, received) => matches = received);
		Pump(() => matches != null);

		VersusMatchData match = VersusMatchListDataCache.GetMatchesList().ReceivedMatches[0];
		// The described match replaces the cached entry with the same id, so the returned object
		// and the cached one are the same.
		Assert.Same(Assert.Single(matches), match);
		Assert.Equal(7, match.Seed);
		Assert.Equal(4, match.GetSenderDescription().AvatarId);
		GhostRecordedPosition position = Assert.Single(match.GetSenderPath());
		Assert.Equal(100, position.TimeMs);
		Assert.Equal(3, position.Position.z);
	}

	[Fact]
	public void DescriptionsAndListInFlightAtOnceEachGetTheirAnswer()
	{
		Send("player1", "player2");
		List("player2");
		VersusMatchData[] matches = null;
		VersusMatchListData list = null;

		// Two commands of different types are in flight together, and each must reach its own
		// callback.
		VersusMatchDataManager.GetReceivedMatchesDescriptions((res, received) => matches = received);
		VersusMatchDataManager.GetMatchesList((res, fetched) => list = fetched);
		Pump(() => matches != null && list != null);

		Assert.True(Assert.Single(matches).HasDescription());
		Assert.Single(list.ReceivedMatches);
	}

	[Fact]
	public void ReplyMovesTheMatchToFinishedForBothPlayers()
	{
		string id = Send("player1", "player2");
		VersusMatchData match = PlayReceived(id);

		Assert.True(Reply(match));

		// On success the same object leaves ReceivedMatches and joins FinishedMatches in the
		// cache.
		VersusMatchListData cached = VersusMatchListDataCache.GetMatchesList();
		Assert.Empty(cached.ReceivedMatches);
		Assert.Same(match, Assert.Single(cached.FinishedMatches));
		// player1 sees the match as finished only because the backend recorded player2's result.
		VersusMatchData seen = Assert.Single(List("player1").FinishedMatches);
		Assert.Equal(6000, seen.ReceiverEndTimeMs);
		Assert.True(seen.IsFinished());
		Assert.True(seen.IsWonBySender());
	}

	[Fact]
	public void RemovedFinishedMatchLeavesOnlyThatPlayersList()
	{
		string id = Send("player1", "player2");
		Reply(PlayReceived(id));
		VersusMatchData finished = List("player1").FinishedMatches[0];

		// Removing is done as player1, the last player whose list was fetched.
		Assert.True(Remove(finished));

		Assert.Empty(VersusMatchListDataCache.GetMatchesList().FinishedMatches);
		Assert.Empty(List("player1").FinishedMatches);
		// The backend keeps removals per player, so player2 still lists the match.
		Assert.Single(List("player2").FinishedMatches);
	}

	[Fact]
	public void BackendErrorLeavesTheCacheAsItWas()
	{
		string id = Send("player1", "player2");
		Reply(PlayReceived(id));
		VersusMatchData finished = List("player2").FinishedMatches[0];
		// An id the backend does not know makes it refuse the whole request, so RemoveAll never
		// runs and the cached match stays.
		finished.MatchId = "999";

		Assert.False(Remove(finished));

		Assert.Single(VersusMatchListDataCache.GetMatchesList().FinishedMatches);
	}

	[Fact]
	public void ResetCacheEmptiesItAndDeletesTheFile()
	{
		Send("player1", "player2");
		List("player2");
		string file = Path.Combine(Application.persistentDataPath, "VersusMatchList.json");
		Assert.True(File.Exists(file));

		VersusMatchListDataCache.ResetCache();

		Assert.False(VersusMatchListDataCache.IsCacheValid());
		Assert.Empty(VersusMatchListDataCache.GetMatchesList().ReceivedMatches);
		Assert.False(File.Exists(file));
	}

	[Fact]
	public void CacheIsReadBackFromItsFileByAFreshStart()
	{
		string id = Send("player1", "player2");
		PlayReceived(id);
		// Writes the result that PlayReceived set only in memory.
		VersusMatchListDataCache.Save();

		// A fresh start: the list is no longer held in memory.
		typeof(VersusMatchListDataCache).GetField("matchesList", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

		VersusMatchData match = Assert.Single(VersusMatchListDataCache.GetMatchesList().ReceivedMatches);
		Assert.Equal(id, match.MatchId);
		Assert.Equal(6000, match.ReceiverEndTimeMs);
	}

	[Fact]
	public void UpdaterFetchesTheListAndThenTheDescriptions()
	{
		Send("player1", "player2");
		// With no name set, GetPlayerId falls back to FB.UserId, which is player2.
		config.editorTestPlayerName = null;
		VersusMatchListUpdater updater = game.AddComponent<VersusMatchListUpdater>();
		updater.Awake();

		// The updater runs after the manager in each frame; the loop ends once a received match
		// has its description, which needs the list first.
		Pump(() => VersusMatchListDataCache.GetMatchesList().ReceivedMatches.Exists(x => x.HasDescription()), updater.Update);

		Assert.True(VersusMatchListDataCache.IsCacheValid());
		Assert.Equal(7, VersusMatchListDataCache.GetMatchesList().ReceivedMatches[0].Seed);
	}

	[Fact]
	public void RetrierSendsTheReplyThatAFinishedReceivedMatchOwes()
	{
		string id = Send("player1", "player2");
		PlayReceived(id);
		VersusMatchReplyRetrier retrier = game.AddComponent<VersusMatchReplyRetrier>();

		// FinishedMatches can only reach one here through a successful reply, which also takes the
		// match out of ReceivedMatches.
		Pump(() => VersusMatchListDataCache.GetMatchesList().FinishedMatches.Count == 1, retrier.Update);

		Assert.Equal(6000, Assert.Single(List("player1").FinishedMatches).ReceiverEndTimeMs);
	}

	[Fact]
	public void FormSendsAMatchWhenItsButtonIsClicked()
	{
		config.editorTestPlayerName = "player1";
		VersusTestMatchForm form = game.AddComponent<VersusTestMatchForm>();
		// The stub GUILayout clicks the button whose caption equals this input during the next
		// OnGUI.
		GUILayout.input = "Send Match";

		form.OnGUI();
		// OnGUI only starts the command, so frames run until its answer has come.
		Pump(() => !CmdVersusMatchSendMatch.IsWaiting());

		VersusMatchData match = Assert.Single(List(form.receiverId).ReceivedMatches);
		Assert.Equal(new[] { "player1", "versus33" }, new[] { match.SenderId, match.VersusId });
	}

	[Fact]
	public void CommandFailsOnAnUnparseableAnswer()
	{
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(info.url = "http://127.0.0.1:" + FreePort() + "/");
		listener.Start();
		// Answers one request with a body that lacks the [res] wrapper, so the command fails to
		// parse it.
		listener.GetContextAsync().ContinueWith(t =>
		{
			t.Result.Response.OutputStream.Write(Encoding.ASCII.GetBytes("hello"));
			t.Result.Response.Close();
		});
		string error = null;

		CmdGetToken.GetToken("player1", (res, result) => error = res ? "no error" : result);
		Pump(() => error != null);

		Assert.StartsWith("Error parsing the response from server. Response: hello", error);
		listener.Close();
	}

	[Fact]
	public void CommandTimesOutWhenTheServerDoesNotAnswer()
	{
		// The listener takes connections into its backlog but never reads or answers them, so only
		// the timeout can end the command.
		TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		info.url = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/";
		info.timeout = 1;
		bool? done = null;
		float start = Time.realtimeSinceStartup;

		CmdGetToken.GetToken("player1", (res, result) => done = res);
		Pump(() => done != null);

		Assert.False(done);
		// A 1-second timeout with 50 ms frames must end the command within 20 to 24 frames, that
		// is 1 to 1.2 seconds of game time.
		Assert.InRange(Time.realtimeSinceStartup - start, 1, 1.2f);
		silent.Stop();
	}
}

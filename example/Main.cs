// The engine's part and no more: signs the player in, builds the object, calls Awake and Start, then
// runs about 30 frames a second. Usage: dotnet run --project example -- [PLAYER_ID [URL]]
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

FB.UserId = args.Length > 0 ? args[0] : "player1";
GameObject game = new GameObject();
BlackLordInfo info = game.AddComponent<BlackLordInfo>();
info.url = args.Length > 1 ? args[1] : "http://127.0.0.1:5080/";
info.showDebugMessages = true;
VersusMatchDataManager manager = game.AddComponent<VersusMatchDataManager>();
game.AddComponent<BeLordConfig>();
VersusMatchListUpdater updater = game.AddComponent<VersusMatchListUpdater>();
VersusMatchReplyRetrier retrier = game.AddComponent<VersusMatchReplyRetrier>();
VersusTestMatchForm form = game.AddComponent<VersusTestMatchForm>();
info.Awake();
manager.Awake();
updater.Awake();
manager.Start();

// A line of standard input is handed to one frame's OnGUI; end of input ends the program.
BlockingCollection<string> lines = new BlockingCollection<string>();
new Thread(() =>
{
	string line;
	while ((line = Console.ReadLine()) != null)
	{
		lines.Add(line);
	}
	lines.CompleteAdding();
}) { IsBackground = true }.Start();

Stopwatch clock = Stopwatch.StartNew();
while (!lines.IsCompleted)
{
	float now = (float)clock.Elapsed.TotalSeconds;
	Time.deltaTime = now - Time.realtimeSinceStartup;
	Time.realtimeSinceStartup = now;
	manager.Update();
	updater.Update();
	retrier.Update();
	bool given = lines.TryTake(out GUILayout.input);
	GUILayout.shown.Clear();
	form.OnGUI();
	if (given)
	{
		Console.Write(GUILayout.shown);
	}
	Thread.Sleep(33);
}

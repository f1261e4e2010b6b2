// Stand-in for the game's backend server: answers the requests that CmdTemplate sends, from its state
// in memory. Run it with `dotnet run --project stubs/Backend [PREFIX]`, or start it in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

public class BackendServer
{
	readonly HttpListener listener = new HttpListener();
	readonly HashSet<string> tokens = new HashSet<string>();
	// Each match under the keys of the game's VersusMatchData, as text.
	readonly List<Dictionary<string, string>> matches = new List<Dictionary<string, string>>();
	readonly HashSet<string> replied = new HashSet<string>();
	// "player/match id" of the finished matches that a player removed from the list.
	readonly HashSet<string> removed = new HashSet<string>();
	int version;

	public static void Main(string[] args)
	{
		string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
		new BackendServer(prefix).Start();
		Console.WriteLine("Backend stand-in listening on " + prefix);
		Thread.Sleep(Timeout.Infinite);
	}

	public BackendServer(string prefix)
	{
		listener.Prefixes.Add(prefix);
	}

	public void Start()
	{
		listener.Start();
		new Thread(() =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				Handle(context);
			}
		}) { IsBackground = true }.Start();
	}

	public void Stop()
	{
		listener.Close();
	}

	void Handle(HttpListenerContext context)
	{
		string answer;
		try
		{
			var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
			answer = "[res]" + Answer(form["op"], form["dt"]) + "[/res]";
		}
		catch (Exception e)
		{
			answer = "[err]" + e.Message + "[/err]";
		}
		byte[] bytes = Encoding.UTF8.GetBytes(answer);
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}

	/// <summary>
	/// dt is "token.f1.f2....hash", the hash being base64 of the MD5 of "token.f1.f2...".
	/// </summary>
	string Answer(string op, string dt)
	{
		int last = dt.LastIndexOf('.');
		string signed = dt.Substring(0, last);
		if (Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(signed))) != dt.Substring(last + 1))
		{
			throw new Exception("wrong hash");
		}
		string[] all = signed.Split('.');
		string[] f = all.Skip(1).ToArray();
		lock (this)
		{
			if (op == "gt")
			{
				string token = Guid.NewGuid().ToString("N");
				tokens.Add(token);
				return token;
			}
			if (!tokens.Contains(all[0]))
			{
				throw new Exception("unknown token");
			}
			switch (op)
			{
				case "vms":
					var match = new Dictionary<string, string>
					{
						["MatchId"] = (matches.Count + 1).ToString(),
						["CreationDate"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(),
						["DataVersion"] = f[0],
						["SenderId"] = f[1],
						["ReceiverId"] = f[2],
						["VersusId"] = f[3],
						["SenderEndTimeMs"] = f[4],
						["SenderRetries"] = f[5],
						["ReceiverEndTimeMs"] = "0",
						["ReceiverRetries"] = "0",
						["Description"] = f[6],
					};
					matches.Add(match);
					version++;
					return match["MatchId"];
				case "vmgl":
					return JsonSerializer.Serialize(new Dictionary<string, object>
					{
						["Version"] = version,
						["ReceivedMatches"] = matches.Where(m => IsReceived(m, f[0])).Select(WithoutDescription),
						["FinishedMatches"] = matches.Where(m => IsFinished(m, f[0])).Select(WithoutDescription),
					});
				case "vmgd":
					return JsonSerializer.Serialize(Ids(f[1]).Select(id => Find(id, m => IsReceived(m, f[0]))).ToList());
				case "vmsr":
					var reply = Find(f[2], m => IsReceived(m, f[0]) && m["SenderId"] == f[1]);
					reply["ReceiverEndTimeMs"] = f[3];
					reply["ReceiverRetries"] = f[4];
					replied.Add(f[2]);
					version++;
					return string.Empty;
				case "vmrf":
					// Every id is checked before any is removed, so a refused request changes nothing.
					foreach (var finished in Ids(f[1]).Select(id => Find(id, m => IsFinished(m, f[0]))).ToList())
					{
						removed.Add(f[0] + "/" + finished["MatchId"]);
					}
					version++;
					return string.Empty;
			}
		}
		throw new Exception("unknown op " + op);
	}

	static string[] Ids(string joined)
	{
		return joined.Split(',', StringSplitOptions.RemoveEmptyEntries);
	}

	Dictionary<string, string> Find(string id, Func<Dictionary<string, string>, bool> rule)
	{
		var match = matches.FirstOrDefault(m => m["MatchId"] == id);
		if (match == null || !rule(match))
		{
			throw new Exception("unknown match " + id);
		}
		return match;
	}

	bool IsReceived(Dictionary<string, string> match, string player)
	{
		return match["ReceiverId"] == player && !replied.Contains(match["MatchId"]);
	}

	bool IsFinished(Dictionary<string, string> match, string player)
	{
		return replied.Contains(match["MatchId"]) && (match["SenderId"] == player || match["ReceiverId"] == player)
			&& !removed.Contains(player + "/" + match["MatchId"]);
	}

	static Dictionary<string, string> WithoutDescription(Dictionary<string, string> match)
	{
		return match.Where(x => x.Key != "Description").ToDictionary(x => x.Key, x => x.Value);
	}
}

using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Sends the versus commands for the player and keeps VersusMatchListDataCache up to date with the
/// answers. On failure the callbacks get false and the cache stays as it was.
/// </summary>
public class VersusMatchDataManager : MonoBehaviour
{
	public static VersusMatchDataManager Instance;

	string token;

	public void Awake()
	{
		Instance = this;
	}

	public void Start()
	{
		CmdGetToken.GetToken(GetPlayerId(), OnGetTokenResponse);
	}

	void OnGetTokenResponse(bool res, string result)
	{
		if (res)
		{
			token = result;
		}
	}

	/// <summary>
	/// Nothing else pumps the commands.
	/// </summary>
	public void Update()
	{
		CmdGetToken.Update();
		CmdVersusMatchGetList.Update();
		CmdVersusMatchGetDescription.Update();
		CmdVersusMatchSendMatch.Update();
		CmdVersusMatchSendReplyMatch.Update();
		CmdVersusMatchRemoveFinishedMatches.Update();
	}

	static string GetPlayerId()
	{
		string name = Instance.GetComponent<BeLordConfig>().editorTestPlayerName;
		return string.IsNullOrEmpty(name) ? GamePlayer.FacebookPlayerId : name;
	}

	public static void GetMatchesList(Action<bool, VersusMatchListData> cbfn)
	{
		CmdVersusMatchGetList.GetList(GetPlayerId(), VersusMatchListDataCache.GetMatchesList().Version, Instance.token, (res, result) =>
		{
			Hashtable ht = res ? MiniJSON.jsonDecode(result) as Hashtable : null;
			if (ht == null)
			{
				cbfn(false, null);
				return;
			}
			VersusMatchListDataCache.SetMatchesList(new VersusMatchListData(ht));
			cbfn(true, VersusMatchListDataCache.GetMatchesList());
		});
	}

	/// <summary>
	/// Asks for the received matches that still lack their description, and puts each one that
	/// comes back in the cache in place of the one with its id.
	/// </summary>
	public static void GetReceivedMatchesDescriptions(Action<bool, VersusMatchData[]> cbfn)
	{
		string[] ids = VersusMatchListDataCache.GetMatchesList().GetReceivedAndNotFinishedMatchesIdsWithoutDescription();
		CmdVersusMatchGetDescription.GetDescriptions(GetPlayerId(), ids, Instance.token, (res, result) =>
		{
			ArrayList list = res ? MiniJSON.jsonDecode(result) as ArrayList : null;
			if (list == null)
			{
				cbfn(false, null);
				return;
			}
			VersusMatchListData matchesList = VersusMatchListDataCache.GetMatchesList();
			VersusMatchData[] matches = new VersusMatchData[list.Count];
			for (int i = 0; i < matches.Length; ++i)
			{
				matches[i] = new VersusMatchData((Hashtable)list[i]);
				int index = matchesList.ReceivedMatches.FindIndex(x => x.MatchId == matches[i].MatchId);
				if (index != -1)
				{
					matchesList.ReceivedMatches[index] = matches[i];
				}
			}
			VersusMatchListDataCache.Save();
			cbfn(true, matches);
		});
	}

	/// <summary>
	/// On success the match gets the id that the backend gave it, and so does the callback.
	/// </summary>
	public static void SendMatchToServer(VersusMatchData match, Action<bool, string> cbfn)
	{
		CmdVersusMatchSendMatch.SendMatch(GetPlayerId(), match, Instance.token, (res, result) =>
		{
			if (res)
			{
				match.MatchId = result;
			}
			cbfn(res, res ? result : null);
		});
	}

	/// <summary>
	/// The cache is saved first, as the match now holds the receiver's result, so that a reply that
	/// fails can be sent again later. On success the match moves from received to finished.
	/// </summary>
	public static void SendMatchReplyToServer(VersusMatchData match, Action<bool> cbfn)
	{
		VersusMatchListDataCache.Save();
		CmdVersusMatchSendReplyMatch.SendMatchReply(GetPlayerId(), match, Instance.token, (res, result) =>
		{
			if (res)
			{
				VersusMatchListData matchesList = VersusMatchListDataCache.GetMatchesList();
				matchesList.ReceivedMatches.Remove(match);
				matchesList.FinishedMatches.Add(match);
				VersusMatchListDataCache.Save();
			}
			cbfn(res);
		});
	}

	public static void RemoveFinishedMatches(VersusMatchData[] matches, Action<bool> cbfn)
	{
		CmdVersusMatchRemoveFinishedMatches.RemoveFinishedMatches(GetPlayerId(), matches, Instance.token, (res, result) =>
		{
			if (res)
			{
				VersusMatchListDataCache.GetMatchesList().FinishedMatches.RemoveAll(x => Array.Exists(matches, m => m.MatchId == x.MatchId));
				VersusMatchListDataCache.Save();
			}
			cbfn(res);
		});
	}
}

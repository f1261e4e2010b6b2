using UnityEngine;
using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class VersusTestMatchForm : MonoBehaviour 
{
	public string matchId; 
	public string versusId = "versus33"; 
	public int seed = 314; 
	public string receiverId = "test2";
	public int senderTimeMs = 33;
	public int senderRetries = 11;
	public int receiverTimeMs = 333;
	public int receiverRetries = 111;
	
	public void OnGUI ()
	{
		GUILayout.BeginHorizontal();
		BeLordConfig conf = VersusMatchDataManager.Instance.GetComponent<BeLordConfig>();
		GUILayout.Label("PlayerId:");
		conf.editorTestPlayerName = GUILayout.TextField(conf.editorTestPlayerName, GUILayout.Width(300));
		GUILayout.EndHorizontal();
		
		if (GUILayout.Button("Reset Cache"))
		{
			VersusMatchListDataCache.ResetCache();
		}
		
		if (GUILayout.Button("Get Match List"))
		{
			VersusMatchDataManager.GetMatchesList(OnGetMatchesResponse);
		}
		
		if (GUILayout.Button("Get Received Matches Descriptions"))
		{
			VersusMatchDataManager.GetReceivedMatchesDescriptions(OnGetReceivedMatchesDescriptionResponse);
		}

		GUILayout.BeginHorizontal();
		GUILayout.Label("MatchId:");
		matchId = GUILayout.TextField(matchId, GUILayout.Width(100));
		GUILayout.Label("VersusId:");
		versusId = GUILayout.TextField(versusId, GUILayout.Width(100));
		GUILayout.Label("Seed:");
		int.TryParse(GUILayout.TextField(seed.ToString(), GUILayout.Width(100)), out seed);
		GUILayout.Label("ReceiverId:");
		receiverId = GUILayout.TextField(receiverId, GUILayout.Width(100));
		GUILayout.Label("Send Time Ms:");
		int.TryParse(GUILayout.TextField(senderTimeMs.ToString(), GUILayout.Width(100)), out senderTimeMs);
		GUILayout.Label("Send Retries:");
		int.TryParse(GUILayout.TextField(senderRetries.ToString(), GUILayout.Width(100)), out senderRetries);
		GUILayout.EndHorizontal();
		
		if (GUILayout.Button("Send Match"))
		{
			VersusMatchData match = new VersusMatchData();
			match.VersusId = versusId;
			match.Seed = seed;
			match.SenderEndTimeMs = senderTimeMs;
			match.SenderRetries = senderRetries;
			match.SetSenderDescription(new GhostAvatarDescription());
			match.SetSenderPath(new GhostRecordedPosition[3]);
			match.ReceiverId = receiverId;
			VersusMatchDataManager.SendMatchToServer(match, OnSendMatchResponse);
		}

		GUILayout.BeginHorizontal();
		GUILayout.Label("Receiver Time Ms:");
		int.TryParse(GUILayout.TextField(receiverTimeMs.ToString(), GUILayout.Width(100)), out receiverTimeMs);
		GUILayout.Label("Receiver Retries:");
		int.TryParse(GUILayout.TextField(receiverRetries.ToString(), GUILayout.Width(100)), out receiverRetries);
		GUILayout.EndHorizontal();
		
		if (GUILayout.Button("Reply Match"))
		{
			VersusMatchListData matchList = VersusMatchListDataCache.GetMatchesList();
			VersusMatchData match = matchList.ReceivedMatches.Find(x => x.MatchId == matchId);
			if (match != null)
			{
				match.ReceiverRetries = receiverRetries;
				match.ReceiverEndTimeMs = receiverTimeMs;
				VersusMatchDataManager.SendMatchReplyToServer(match, OnSendMatchReplyResponse);
			}
			else
			{
				Debug.LogError ("no received match with id " + matchId + " to reply");
			}
		}

		if (GUILayout.Button("Remove Finished Match"))
		{
			VersusMatchListData matchList = VersusMatchListDataCache.GetMatchesList();
			VersusMatchData match = matchList.FinishedMatches.Find(x => x.MatchId == matchId);
			if (match != null)
			{
				VersusMatchDataManager.RemoveFinishedMatches(new VersusMatchData[] {match}, OnRemoveFinishedMatchesResponse);
			}
			else
			{
				Debug.LogError ("no received match with id " + matchId + " to reply");
			}
		}
	}
	
	void OnGetMatchesResponse (bool res, VersusMatchListData matchesList)
	{
		if (res)
		{
			Debug.Log ("--- GET MATCH LIST OK! ---");
			Debug.Log (matchesList.ToJson());
		}
		else
		{
			Debug.Log ("--- GET MATCH LIST ERROR! ---");
		}
	}
	
	void OnGetReceivedMatchesDescriptionResponse (bool res, VersusMatchData[] receivedMatches)
	{
		if (res)
		{
			Debug.Log ("--- GET RECEIVED MATCHES DESCRIPTIONS OK! ---");
			foreach (VersusMatchData d in receivedMatches)
			{
				Debug.Log (MiniJSON.jsonEncode(d.Serialize()));
			}
		}
		else
		{
			Debug.Log ("--- GET RECEIVED MATCHES DESCRIPTIONS ERROR! ---");
		}
	}
	
	void OnSendMatchResponse (bool res, string matchId)
	{
		if (res)
		{
			Debug.Log ("--- SEND MATCH OK! ---");
			this.matchId = matchId;
			Debug.Log (matchId);
		}
		else
		{
			Debug.Log ("--- SEND MATCH ERROR! ---");
		}
	}
	
	void OnSendMatchReplyResponse (bool res)
	{
		if (res)
		{
			Debug.Log ("--- SEND MATCH REPLY OK! ---");
			versusId = matchId;
			Debug.Log (matchId);
		}
		else
		{
			Debug.Log ("--- SEND MATCH REPLY ERROR! ---");
		}
	}

	void OnRemoveFinishedMatchesResponse (bool res)
	{
		if (res)
		{
			Debug.Log ("--- REMOVE FINISHED MATCHES OK! ---");
		}
		else
		{
			Debug.Log ("--- REMOVE FINISHED MATCHES ERROR! ---");
		}
	}
}

/*
 * Sends a reply as operation vmsr, dot-joining the player id, sender id, match id, receiver end
 * time and receiver retries through FormatData and Call.
 */
using UnityEngine;

public class CmdVersusMatchSendReplyMatch : CmdTemplate<CmdVersusMatchSendReplyMatch>
{
	public static void SendMatchReply(string playerId, VersusMatchData match, string token, BlackLordRes cbfn)
	{	
		string request =
			FormatData(playerId, match.SenderId, match.MatchId,
			match.ReceiverEndTimeMs.ToString(), match.ReceiverRetries.ToString());
		
		Call(request, "vmsr", token, cbfn);
	}
	
	
	//Storage >>>	
    public static void SaveToTempLocation(VersusMatchData matchData)
    {
    }
}

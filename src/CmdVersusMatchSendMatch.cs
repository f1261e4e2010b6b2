/*
 * Uploads a match as operation vms, dot-joining its data version, the player id, receiver, versus
 * id, sender end time, retries and the Base64 description JSON.
 */
using UnityEngine;

public class CmdVersusMatchSendMatch : CmdTemplate<CmdVersusMatchSendMatch>
{
	public static void SendMatch(string playerId, VersusMatchData match, string token, BlackLordRes cbfn)
	{
		string request =
			FormatData(match.DataVersion.ToString(), playerId, match.ReceiverId, match.VersusId,
			match.SenderEndTimeMs.ToString(), match.SenderRetries.ToString(), match.SerializeDescriptionToJson().EncodeTo64());

        Call(request, "vms", token, cbfn);
    }
	
	
	//Storage >>>	
    public static void SaveToTempLocation(VersusMatchData matchData)
    {
    }
}

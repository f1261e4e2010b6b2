/*
 * Collects the MatchId of each given match into a comma-separated list and sends it after the
 * player id through Call as operation vmrf.
 */
using UnityEngine;

public class CmdVersusMatchRemoveFinishedMatches : CmdTemplate<CmdVersusMatchRemoveFinishedMatches>
{
	public static void RemoveFinishedMatches(string playerId, VersusMatchData[] matches, string token, BlackLordRes cbfn)
	{
		// With an empty array the list stays empty, so only the player id and a trailing dot are
		// sent.
		string matchesIds = string.Empty;
		for (int i = 0, imax = matches.Length; i < imax; ++i)
		{
			if (i > 0)
			{
				matchesIds += ",";
			}
			matchesIds += matches[i].MatchId;
		}
		
		string request = FormatData(playerId, matchesIds);
		
		Call(request, "vmrf", token, cbfn);
	}
	
	
	//Storage >>>	
	public static void DeleteTempLocation()
    {
    }
}

using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The player's matches as the backend lists them: received (waiting for this player's reply) and
/// finished.
/// </summary>
public class VersusMatchListData
{
	public int Version;
	public List<VersusMatchData> ReceivedMatches = new List<VersusMatchData>();
	public List<VersusMatchData> FinishedMatches = new List<VersusMatchData>();

	public VersusMatchListData()
	{
	}

	public VersusMatchListData(Hashtable ht)
	{
		Version = MiniJSONUtils.GetInt32(ht, "Version", 0);
		ReadMatches(ht["ReceivedMatches"] as ArrayList, ReceivedMatches);
		ReadMatches(ht["FinishedMatches"] as ArrayList, FinishedMatches);
	}

	static void ReadMatches(ArrayList source, List<VersusMatchData> matches)
	{
		if (source == null)
		{
			return;
		}
		foreach (object match in source)
		{
			if (match is Hashtable)
			{
				matches.Add(new VersusMatchData((Hashtable)match));
			}
		}
	}

	public string ToJson()
	{
		Hashtable ht = new Hashtable();
		ht["Version"] = Version;
		ht["ReceivedMatches"] = ReceivedMatches.ConvertAll(x => x.Serialize());
		ht["FinishedMatches"] = FinishedMatches.ConvertAll(x => x.Serialize());
		return MiniJSON.jsonEncode(ht);
	}

	public string[] GetReceivedAndNotFinishedMatchesIdsWithoutDescription()
	{
		return ReceivedMatches.FindAll(x => !x.IsFinished() && !x.HasDescription()).ConvertAll(x => x.MatchId).ToArray();
	}

	/// <summary>
	/// Received matches played out here whose reply the backend has not taken yet.
	/// </summary>
	public VersusMatchData[] GetReceivedAndFinishedMatches()
	{
		return ReceivedMatches.FindAll(x => x.IsFinished()).ToArray();
	}
}

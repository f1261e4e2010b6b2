/// <summary>
/// Joins the match ids with commas, puts them after the player id through FormatData, and sends the
/// result through Call as operation vmgd.
/// </summary>
public class CmdVersusMatchGetDescription : CmdTemplate<CmdVersusMatchGetDescription>
{
	public static void GetDescriptions(string playerId, string[] matchesIds, string token, BlackLordRes cbfn)
	{
		string matches = string.Empty;
		for (int i = 0, imax = matchesIds.Length; i < imax; ++i)
		{
			if (i > 0)
			{
				matches += ",";
			}
			matches += matchesIds[i];
		}
		
		string request = FormatData(playerId, matches);

		Call(request, "vmgd", token, cbfn);
	}
}

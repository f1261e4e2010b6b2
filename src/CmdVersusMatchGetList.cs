/// <summary>
/// Dot-joins the player id and last version with FormatData and sends them through Call as
/// operation vmgl.
/// </summary>
public class CmdVersusMatchGetList : CmdTemplate<CmdVersusMatchGetList>
{
	public static void GetList(string playerId, int lastVersion, string token, BlackLordRes cbfn)
	{
		string request = FormatData(playerId, lastVersion.ToString());

		Call(request, "vmgl", token, cbfn);
	}
	
	
	//Storage >>>	
    public static VersusMatchData LoadFromTempLocation()
    {
		return null;
	}
}

public class CmdGetToken : CmdTemplate<CmdGetToken>
{
	/// <summary>
	/// Asks the backend for a new token, operation "gt"; the request itself carries an empty token.
	/// </summary>
	public static void GetToken(string playerId, BlackLordRes cbfn)
	{
		Call(FormatData(playerId), "gt", string.Empty, cbfn);
	}
}

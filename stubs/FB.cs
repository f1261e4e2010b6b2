/// <summary>
/// Stand-in for the Facebook SDK's sign-in: signed in as the id that the host hands it.
/// </summary>
public static class FB
{
	public static string UserId = string.Empty;

	public static bool IsLoggedIn { get { return !string.IsNullOrEmpty(UserId); } }
}

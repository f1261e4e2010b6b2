/// <summary>
/// Reports the social sign-in state by asking FB.IsLoggedIn directly.
/// </summary>
public static class SocialUtils
{
	public static bool IsSocialLoggedIn()
	{
		return FB.IsLoggedIn;
	}
}

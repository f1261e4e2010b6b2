/// <summary>
/// Gives FB.UserId while a social sign-in is active, else DEFAULT_FACEBOOK_PLAYER_ID, and tells
/// whether the current id equals that constant.
/// </summary>
public static class GamePlayer
{
	public const string DEFAULT_FACEBOOK_PLAYER_ID = "";

	public static string FacebookPlayerId { get { return SocialUtils.IsSocialLoggedIn() ? FB.UserId : DEFAULT_FACEBOOK_PLAYER_ID; } }

	public static bool IsFacebookPlayerIdDefault { get { return FacebookPlayerId == DEFAULT_FACEBOOK_PLAYER_ID; } }
}

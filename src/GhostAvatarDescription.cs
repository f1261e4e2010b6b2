/*
 * Holds the ghost's avatar id and moves it between a decoded JSON Hashtable and the string
 * dictionary used for sending, where the id is decimal text.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// How the sender's ghost looks.
/// </summary>
public class GhostAvatarDescription
{
	public int AvatarId;

	public GhostAvatarDescription()
	{
	}

	public GhostAvatarDescription(Hashtable ht)
	{
		// A missing key, or a value that is neither a number nor numeric text, leaves AvatarId at
		// 0.
		AvatarId = MiniJSONUtils.GetInt32(ht, "AvatarId", 0);
	}

	public Dictionary<string, string> Serialize()
	{
		var ser = new Dictionary<string, string>();
		MiniJSONUtils.SetInt32(ser, "AvatarId", AvatarId);
		return ser;
	}
}

using UnityEngine;

/// <summary>
/// Where the backend is and how the commands talk to it; timeout is in seconds.
/// </summary>
public class BlackLordInfo : MonoBehaviour
{
	public static BlackLordInfo Instance;

	public string url;
	public bool showDebugMessages;
	public float timeout = 10;

	public void Awake()
	{
		Instance = this;
	}

	public string GetURL()
	{
		return url;
	}
}

using UnityEngine;

public class BeLordConfig : MonoBehaviour
{
	/// <summary>
	/// When not empty, the backend commands are sent for this player instead of the signed-in one.
	/// </summary>
	public string editorTestPlayerName;
}

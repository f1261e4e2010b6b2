using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// The player's match list, kept in VersusMatchList.json under Application.persistentDataPath.
/// </summary>
public static class VersusMatchListDataCache
{
	const string FILE_NAME = "VersusMatchList.json";
	const float VALID_SECONDS = 60;

	static VersusMatchListData matchesList;
	static bool fromServer;
	static float setTime;

	static string FilePath { get { return Path.Combine(Application.persistentDataPath, FILE_NAME); } }

	/// <summary>
	/// On first use it is read from the file, or empty when there is none.
	/// </summary>
	public static VersusMatchListData GetMatchesList()
	{
		if (matchesList == null)
		{
			Hashtable ht = File.Exists(FilePath) ? MiniJSON.jsonDecode(File.ReadAllText(FilePath)) as Hashtable : null;
			matchesList = ht != null ? new VersusMatchListData(ht) : new VersusMatchListData();
		}
		return matchesList;
	}

	/// <summary>
	/// Takes the list that the backend answered and saves it.
	/// </summary>
	public static void SetMatchesList(VersusMatchListData list)
	{
		matchesList = list;
		fromServer = true;
		setTime = Time.realtimeSinceStartup;
		Save();
	}

	public static void Save()
	{
		File.WriteAllText(FilePath, GetMatchesList().ToJson());
	}

	public static bool IsCacheValid()
	{
		return fromServer && Time.realtimeSinceStartup - setTime < VALID_SECONDS;
	}

	public static void ResetCache()
	{
		matchesList = new VersusMatchListData();
		fromServer = false;
		File.Delete(FilePath);
	}
}

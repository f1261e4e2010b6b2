/*
 * Polls the server for the versus match list and for descriptions of received, unfinished matches,
 * driven each frame through the static TryToUpdateList. All state is static and shared by every
 * instance: waitingServer blocks new requests while one is pending, and nextTryTime gates the next
 * attempt; each response clears the flag and sets nextTryTime RETRY_DELAY seconds ahead.
 */
using UnityEngine;

/// <summary>
/// Updates the match list every X seconds
/// and the match description every Y seconds
/// </summary>
public class VersusMatchListUpdater : MonoBehaviour 
{
	private const int START_DELAY = 5;
	private const int RETRY_DELAY = 5;
	private static bool waitingServer = false;
	static float nextTryTime = 0;

	public void Awake ()
	{
		// Only the first Awake sets the start delay, because nextTryTime stays nonzero afterwards;
		// for example, Awake at 2s gives 7s.
		if (nextTryTime == 0)
			nextTryTime = Time.realtimeSinceStartup + START_DELAY;
	}

	public void Update ()
	{
		TryToUpdateList();
	}

	public static void TryToUpdateList ()
	{
		if (waitingServer || !SocialUtils.IsSocialLoggedIn() || VersusMatchDataManager.Instance == null)
			return;

		if (GamePlayer.IsFacebookPlayerIdDefault)
			return;

		if (Time.realtimeSinceStartup > nextTryTime)
		{
			if (!VersusMatchListDataCache.IsCacheValid())
			{
				UpdateMatchList();
			}
			else if (VersusMatchListDataCache.GetMatchesList().GetReceivedAndNotFinishedMatchesIdsWithoutDescription().Length > 0)
			{
				UpdateMatchDescription();
			}
		}
	}

	private static void UpdateMatchList ()
	{
		// If a token request is pending nothing is sent, and the check repeats on the next frame.
		if (!CmdGetToken.IsWaiting())
		{
			waitingServer = true;
			VersusMatchDataManager.GetMatchesList(OnGetMatchListResponse);
		}
	}

	private static void UpdateMatchDescription ()
	{
		if (!CmdGetToken.IsWaiting())
		{
			waitingServer = true;
			VersusMatchDataManager.GetReceivedMatchesDescriptions(OnGetReceivedMatchesDescriptionsResponse);
		}
	}

	private static void OnGetMatchListResponse (bool res, VersusMatchListData matchesList)
	{
		waitingServer = false;
		nextTryTime = Time.realtimeSinceStartup + RETRY_DELAY;

		// On success, missing descriptions are fetched at once without waiting for nextTryTime.
		if (res && VersusMatchListDataCache.GetMatchesList().GetReceivedAndNotFinishedMatchesIdsWithoutDescription().Length > 0)
		{
			UpdateMatchDescription();
		}
	}

	private static void OnGetReceivedMatchesDescriptionsResponse (bool res, VersusMatchData[] matches)
	{
		waitingServer = false;
		nextTryTime = Time.realtimeSinceStartup + RETRY_DELAY;
	}
}

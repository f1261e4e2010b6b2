/*
 * Sends replies for received, finished matches one at a time. After startDelay seconds, each
 * attempt sends the first such match from the cache and waits for the response. The response
 * starts a retryDelay cooldown. When none remain, it stops for good.
 */
using UnityEngine;

/// <summary>
/// Retries sending the replies of received finished matches
/// every X seconds
/// </summary>
public class VersusMatchReplyRetrier : MonoBehaviour 
{
	public float startDelay = 3;
	public float retryDelay = 5;
	float nextTryCooldown = 0;
	float time = 0;
	bool stopTrying = false;
	bool waitingServer = false;

	public void Update ()
	{
		if (stopTrying || waitingServer || !SocialUtils.IsSocialLoggedIn())
			return;

		time += Time.deltaTime;
		// Both timers advance only while logged in and no request is pending.
		nextTryCooldown -= Time.deltaTime;

		if (time > startDelay && nextTryCooldown < 0 && !CmdGetToken.IsWaiting())
		{
			VersusMatchData[] receivedFinished = VersusMatchListDataCache.GetMatchesList().GetReceivedAndFinishedMatches();

			if (receivedFinished.Length == 0)
			{
				stopTrying = true;
				return;
			}

			waitingServer = true;
			VersusMatchDataManager.SendMatchReplyToServer (receivedFinished[0], OnSendMatchReplyResponse);
		}
	}

	void OnSendMatchReplyResponse (bool res)
	{
		waitingServer = false;
		nextTryCooldown = retryDelay;
	}
}

/*
 * Holds one versus match between a sender and a receiver: the ids, the creation date, each side's
 * end time and retry count, and a description made of a seed plus a Base64 avatar and path.
 * Serialize and Deserialize map the fields to string keys. The description is nested in them as
 * Base64 JSON that SerializeDescriptionToJson builds and DeserializeDescriptionFromJson reads. The
 * other members derive expiry, validity and the outcome from the end times and retries, where a
 * receiver time of 0 or less means no result yet.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class VersusMatchData : IComparable
{
    public const int VERSION = 1;
    public const int MATCH_EXPIRATION_DAYS = 7;
    public const int MIN_RECEIVER_TIME = 1000;
    /// <summary>
    /// A non-empty placeholder id, so a new match still passes the MatchId check in IsValid.
    /// </summary>
    public const string TEMP_MATCH_ID = "temp";

    public string MatchId = TEMP_MATCH_ID;
    public int CreationDate;
    public int DataVersion = VERSION;
    public string VersusId = string.Empty;
    public string SenderId = string.Empty;
    public int Seed;
    public int SenderEndTimeMs;
    public int SenderRetries;
    public string SenderDescriptionBase64 = string.Empty;
    public string SenderPathBase64 = string.Empty;
    public string ReceiverId = string.Empty;
    public int ReceiverEndTimeMs;
    public int ReceiverRetries;

    public VersusMatchData()
    { }

    public VersusMatchData(Hashtable ht)
    {
        Deserialize(ht);
    }

    /// <summary>
    /// Adds seven days to the creation date and converts it back through DateUtil to the same int
    /// form as CreationDate.
    /// </summary>
    public int ExpirationDate { get { return DateUtil.ConvertToInt32(DateUtil.ConvertToDateTime(CreationDate).AddDays(MATCH_EXPIRATION_DAYS)); } }
    public TimeSpan RemainingTime { get { return DateUtil.ConvertToDateTime(CreationDate).AddDays(MATCH_EXPIRATION_DAYS) - DateTime.UtcNow; } }
    /// <summary>
    /// RemainingTime goes negative once creation plus seven days is earlier than DateTime.UtcNow,
    /// and that sign is all this checks.
    /// </summary>
    public bool Expired { get { return RemainingTime.Ticks < 0; } }

    //Metodos de acceso auxiliares >>>
    public GhostAvatarDescription GetSenderDescription()
    {
        // An empty field gives a default description instead of decoding an empty string.
        if (string.IsNullOrEmpty(SenderDescriptionBase64))
        {
            return new GhostAvatarDescription();
        }

		// The stored text is Base64 of the JSON written by SetSenderDescription, so it is decoded
		// to text first and then parsed.
		return new GhostAvatarDescription((Hashtable)MiniJSON.jsonDecode(SenderDescriptionBase64.DecodeFrom64()));
    }

    public void SetSenderDescription(GhostAvatarDescription description)
    {
        SenderDescriptionBase64 = MiniJSON.jsonEncode(description.Serialize()).EncodeTo64();
    }

    public GhostRecordedPosition[] GetSenderPath()
    {
        if (string.IsNullOrEmpty(SenderPathBase64))
        {
            return new GhostRecordedPosition[] {};
        }

        // The path is Base64 of the binary from GhostRecorderSerializer, so it is decoded to
        // bytes, not to text.
        return GhostRecorderSerializer.Deserialize(SenderPathBase64.DecodeFrom64ToByteArray());
    }

    public void SetSenderPath(GhostRecordedPosition[] path)
    {
        SenderPathBase64 = GhostRecorderSerializer.Serialize(path).EncodeTo64();
    }

    //Serializacion y de-serializacion >>>
	public Dictionary<string, string> Serialize()
    {
        var ht = new Dictionary<string, string>();

        MiniJSONUtils.SetString(ht, "MatchId", MatchId);
        MiniJSONUtils.SetInt32(ht, "CreationDate", CreationDate);
        MiniJSONUtils.SetInt32(ht, "DataVersion", DataVersion);
        MiniJSONUtils.SetString(ht, "VersusId", VersusId);
        MiniJSONUtils.SetString(ht, "SenderId", SenderId);
		MiniJSONUtils.SetInt32(ht, "SenderEndTimeMs", SenderEndTimeMs);
        MiniJSONUtils.SetInt32(ht, "SenderRetries", SenderRetries);
        MiniJSONUtils.SetString(ht, "ReceiverId", ReceiverId);
		MiniJSONUtils.SetInt32(ht, "ReceiverEndTimeMs", ReceiverEndTimeMs);
        MiniJSONUtils.SetInt32(ht, "ReceiverRetries", ReceiverRetries);
		// Seed, avatar description and path travel together as one Base64 JSON string under
		// Description, the same value SendMatch uploads.
		MiniJSONUtils.SetString(ht, "Description", SerializeDescriptionToJson().EncodeTo64());

        return ht;
    }
	
	public void Deserialize(Hashtable ht)
    {
        // Missing keys fall back to defaults; MatchId defaults to empty and DataVersion to -1, so
        // IsValid rejects data that lacks them.
        MatchId = MiniJSONUtils.GetString(ht, "MatchId", string.Empty);
        CreationDate = MiniJSONUtils.GetInt32(ht, "CreationDate", 0);
        DataVersion = MiniJSONUtils.GetInt32(ht, "DataVersion", -1);
        VersusId = MiniJSONUtils.GetString(ht, "VersusId", string.Empty);
        SenderId = MiniJSONUtils.GetString(ht, "SenderId", string.Empty);
		SenderEndTimeMs = MiniJSONUtils.GetInt32(ht, "SenderEndTimeMs", 0);
        SenderRetries = MiniJSONUtils.GetInt32(ht, "SenderRetries", 0);
        ReceiverId = MiniJSONUtils.GetString(ht, "ReceiverId", string.Empty);
		ReceiverEndTimeMs = MiniJSONUtils.GetInt32(ht, "ReceiverEndTimeMs", 0);
        ReceiverRetries = MiniJSONUtils.GetInt32(ht, "ReceiverRetries", 0);

        var base64 = MiniJSONUtils.GetString(ht, "Description", string.Empty);
        // The description is applied only when present and when it decodes to a JSON object;
        // otherwise the current seed, avatar and path are kept.
        if (!string.IsNullOrEmpty(base64))
        {
			var json = MiniJSON.jsonDecode(base64.DecodeFrom64());
			
			if (json is Hashtable)
			{
				DeserializeDescriptionFromJson ((Hashtable)json);
			}
        }
    }

    public string SerializeDescriptionToJson()
    {
		var ser = new Dictionary<string, string>();
		
		MiniJSONUtils.SetInt32(ser, "Seed", Seed);
		// Empty parts are left out, and DeserializeDescriptionFromJson reads absent keys back as
		// empty strings.
		if (!string.IsNullOrEmpty(SenderDescriptionBase64))
		{
		    MiniJSONUtils.SetString(ser, "SenderDescription", SenderDescriptionBase64);
		}
		if (!string.IsNullOrEmpty(SenderPathBase64))
		{
		    MiniJSONUtils.SetString(ser, "SenderPath", SenderPathBase64);
		}

		return MiniJSON.jsonEncode(ser);
    }
	
	public void DeserializeDescriptionFromJson(Hashtable ht)
	{
		Seed = MiniJSONUtils.GetInt32 (ht, "Seed", 0);
        SenderDescriptionBase64 = MiniJSONUtils.GetString(ht, "SenderDescription", string.Empty);
        SenderPathBase64 = MiniJSONUtils.GetString(ht, "SenderPath", string.Empty);
	}

    public void ClearDescription()
    {
        Seed = 0;
        SenderPathBase64 = string.Empty;
        SenderDescriptionBase64 = string.Empty;
    }

    public bool IsValid()
    {
        // Requires exactly the current VERSION, a non-empty MatchId and at least one player id;
        // for example, the -1 that Deserialize gives for a missing version fails.
        return DataVersion > 0 && DataVersion == VERSION && !string.IsNullOrEmpty(MatchId) && (!string.IsNullOrEmpty(SenderId) || !string.IsNullOrEmpty(ReceiverId));
    }

    public int GetReceiverRetriesLeft()
    {
        // Subtracts ReceiverRetries from SenderRetries and clamps the result at 0: sender 3 and
        // receiver 5 give 0, not -2.
        return Mathf.Max(0, SenderRetries - ReceiverRetries);
    }

    public bool IsFinished()
    {
        // The match is finished when no retries are left or when the receiver has posted a time
        // under the sender's; for example, sender 5000 and receiver 4000 ends it even with retries
        // left.
        return GetReceiverRetriesLeft() == 0 || (ReceiverEndTimeMs > 0 && (ReceiverEndTimeMs < SenderEndTimeMs));
    }

    public bool IsWonBySender()
    {
        // The sender wins when the receiver has no time yet or a slower one; equal times, such as
        // both 3000, count for neither side.
        return ReceiverEndTimeMs <= 0 || SenderEndTimeMs < ReceiverEndTimeMs;
    }

    public bool IsWonByReceiver()
    {
        // Like IsFinished, a receiver time of 0 or less means no result yet.
        return ReceiverEndTimeMs > 0 && ReceiverEndTimeMs < SenderEndTimeMs;
    }

    public bool HasDescription()
    {
        return !string.IsNullOrEmpty(SenderPathBase64) && !string.IsNullOrEmpty(SenderDescriptionBase64);
    }

    public int CompareTo(object obj)
    {
        if (obj is VersusMatchData)
        {
            // Orders matches by MatchId with culture-sensitive string.Compare, and any other
            // object makes this instance sort first.
            return string.Compare(MatchId, ((VersusMatchData)obj).MatchId);
        }

        return -1;
    }
}

/*
 * Unit tests for versus-match rules and receipt parsing. The match tests cover when a match
 * finishes and who wins, from end times and retry counts; validity and a seven-day expiry; and a
 * JSON encode-decode round trip. The receipt tests decode a base64 receipt and check its date and
 * bundle rules. Each test builds its own data, so no test depends on another.
 */
using System;
using System.Collections;
using Xunit;

public class RulesTests
{
	[Fact]
	public void MatchIsFinishedWhenRetriesRunOutOrTheReceiverIsFaster()
	{
		VersusMatchData match = new VersusMatchData { MatchId = "1", SenderId = "a", SenderEndTimeMs = 1000, SenderRetries = 3 };
		Assert.False(match.IsFinished());
		Assert.True(match.IsWonBySender());
		Assert.False(match.IsWonByReceiver());
		Assert.True(match.IsValid());

		match.ReceiverRetries = 1;
		match.ReceiverEndTimeMs = 1200;
		// The receiver has used 1 of the sender's 3 retries, so 2 are left.
		Assert.Equal(2, match.GetReceiverRetriesLeft());
		Assert.False(match.IsFinished());

		match.ReceiverRetries = 5;
		// Using 5 retries against the sender's 3 leaves 0, not a negative count, and that alone
		// finishes the match.
		Assert.Equal(0, match.GetReceiverRetriesLeft());
		Assert.True(match.IsFinished());
		Assert.True(match.IsWonBySender());

		match.ReceiverRetries = 1;
		// A receiver time of 900 beats the sender's 1000, so the match finishes at once even with
		// retries left.
		match.ReceiverEndTimeMs = 900;
		Assert.True(match.IsFinished());
		Assert.True(match.IsWonByReceiver());
		Assert.False(match.IsWonBySender());

		// Equal times of 1000 give no winner on either side.
		match.ReceiverEndTimeMs = 1000;
		Assert.False(match.IsWonBySender());
		Assert.False(match.IsWonByReceiver());
	}

	[Fact]
	public void MatchValidityAndExpiry()
	{
		// Six days old is still inside the seven-day window checked below.
		VersusMatchData match = new VersusMatchData { ReceiverId = "b", CreationDate = DateUtil.ConvertToInt32(DateTime.UtcNow.AddDays(-6)) };
		Assert.True(match.IsValid());
		Assert.False(match.Expired);
		Assert.Equal(match.CreationDate + 7 * 24 * 3600, match.ExpirationDate);

		match.CreationDate = DateUtil.ConvertToInt32(DateTime.UtcNow.AddDays(-8));
		Assert.True(match.Expired);

		match.ReceiverId = string.Empty;
		Assert.False(match.IsValid());
		// A match built from a table holding only MatchId and SenderId is not valid.
		Assert.False(new VersusMatchData(new Hashtable { { "MatchId", "1" }, { "SenderId", "a" } }).IsValid());
	}

	[Fact]
	public void MatchSurvivesTheJsonRoundTrip()
	{
		VersusMatchData match = new VersusMatchData { MatchId = "5", CreationDate = 1700000000, SenderId = "a", ReceiverId = "b", Seed = 9, SenderEndTimeMs = 1234, ReceiverRetries = 2 };
		match.SetSenderDescription(new GhostAvatarDescription { AvatarId = 3 });
		match.SetSenderPath(new GhostRecordedPosition[2]);

		VersusMatchData copy = new VersusMatchData((Hashtable)MiniJSON.jsonDecode(MiniJSON.jsonEncode(match.Serialize())));

		// Comparing the encoded text checks every serialized field, not only the ones asserted
		// after it.
		Assert.Equal(MiniJSON.jsonEncode(match.Serialize()), MiniJSON.jsonEncode(copy.Serialize()));
		Assert.Equal(9, copy.Seed);
		Assert.Equal(3, copy.GetSenderDescription().AvatarId);
		Assert.Equal(2, copy.GetSenderPath().Length);
	}

	[Fact]
	public void ReceiptIsParsed()
	{
		string purchaseInfo = "{\n\t\"quantity\" = \"2\";\n\t\"product-id\" = \"coins.100\";\n\t\"transaction-id\" = \"1000000046178817\";\n"
			+ "\t\"purchase-date\" = \"2012-04-30 15:05:55 Etc/GMT\";\n\t\"bvrs\" = \"1.0\";\n}";
		// The purchase info is base64 inside the receipt text, and the whole receipt is
		// base64-encoded again below.
		string receipt = "{\n\t\"signature\" = \"AAAA\";\n\t\"purchase-info\" = \"" + purchaseInfo.EncodeTo64() + "\";\n\t\"pod\" = \"100\";\n}";

		ApplePurchaseInfo info = ApplePurchaseInfo.ParseReceiptBase64(receipt.EncodeTo64());

		Assert.Equal(2, info.quantity);
		Assert.Equal("coins.100", info.product_id);
		Assert.Equal("1000000046178817", info.transaction_id);
		// The date ending in "Etc/GMT" is read as UTC.
		Assert.Equal(new DateTime(2012, 4, 30, 15, 5, 55, DateTimeKind.Utc), info.purchase_date);
		Assert.Equal("1.0", info.bvrs);
		Assert.True(info.Valid());
		// Input that is not base64 yields null rather than an exception.
		Assert.Null(ApplePurchaseInfo.ParseReceiptBase64("not base64"));
	}

	[Fact]
	public void ReceiptChecksDateAndBundle()
	{
		// A purchase date 23 hours ahead is still accepted, but 25 hours is not, and an empty
		// bundle id passes.
		ApplePurchaseInfo info = new ApplePurchaseInfo { purchase_date = DateTime.UtcNow.AddHours(23), bid = string.Empty };
		Assert.True(info.Valid());

		info.purchase_date = DateTime.UtcNow.AddHours(25);
		Assert.False(info.ValidPurchaseDate());

		info.purchase_date = DateTime.MinValue;
		info.bid = "com.other.game";
		Assert.False(info.ValidBundleIdentifier());
		Assert.False(info.Valid());
	}
}

using System;
using System.Collections;
using UnityEngine;

// Represents the Apple.Receipt purchase_info (see https://developer.apple.com/library/IOs/releasenotes/General/ValidateAppStoreReceipt/Chapters/ReceiptFields.html)
public class ApplePurchaseInfo
{
    /// <summary>
    /// When set, the full decoded receipt, purchase info and signature are written to the log.
    /// </summary>
    public static bool showDebugInfo = false;

    // The number of items the user purchased. This value corresponds to the quantity property of the SKPayment object stored in the transaction’s payment property.
    public int quantity;
    // The product identifier of the item that was purchased. This value corresponds to the productIdentifier property of the SKPayment object stored in the transaction’s payment property.
    public string product_id;
    // The transaction identifier of the item that was purchased. This value corresponds to the transaction’s transactionIdentifier property.
    public string transaction_id;
    // For a transaction that restores a previous transaction, the transaction identifier of the original transaction. Otherwise, identical to the transaction identifier. This value corresponds to the original transaction’s transactionIdentifier property.
    // All receipts in a chain of renewals for an auto-renewable subscription have the same value for this field.
    public string original_transaction_id;
    // The date and time this transaction was made. This value corresponds to the transaction’s transactionDate property.
    public DateTime purchase_date;
    // For a transaction that restores a previous transaction, the date of the original transaction.
    public DateTime original_purchase_date;
    // The primary key for identifying subscription purchases.
    public string app_item_id;
    // This value is a monotonically increasing number used to compare different builds of your app. Higher values mean later app versions.
    public int version_external_identifier;
    // The bundle identifier as it is in the info.plist.
    public string bid;
    // The bundle version as it is in the info.plist; not guaranteed to be equal to the CFBundleShortVersionString.
    public string bvrs;

    /// <summary>
    /// This returns null on any failure, and exceptions are logged rather than rethrown.
    /// </summary>
    public static ApplePurchaseInfo ParseReceiptBase64(string receiptBase64)
    {
        try
        {
            string noJson = StringUtil.DecodeFrom64(receiptBase64);
            string json = AppleJsonToJson(noJson);

            string purchaseInfoNoJson = string.Empty;
            string purchaseInfo = string.Empty;
            string signature = string.Empty;

            object obj = MiniJSON.jsonDecode(json);
            if (MiniJSON.lastDecodeSuccessful() && obj is Hashtable)
            {
                Hashtable table = (Hashtable)obj;
                // The type checks skip non-string values instead of letting the casts throw.
                if (table.ContainsKey("signature") && table["signature"] is string)
                    signature = StringUtil.DecodeFrom64((string)table["signature"]);
                if (table.ContainsKey("purchase-info") && table["purchase-info"] is string)
                {
                    purchaseInfoNoJson = StringUtil.DecodeFrom64((string)table["purchase-info"]);
                    purchaseInfo = AppleJsonToJson(purchaseInfoNoJson);
                }
            }

            if (showDebugInfo)
            {
                Debug.Log("---------------------");
                Debug.Log("---------------------");
                Debug.Log("---------------------");
                Debug.Log("Receipt No Json:");
                Debug.Log(noJson);
                Debug.Log("---------------------");
                Debug.Log("Receipt Json:");
                Debug.Log(json);
                Debug.Log("---------------------");
                Debug.Log("Purchase Info No Json:");
                Debug.Log(purchaseInfoNoJson);
                Debug.Log("---------------------");
                Debug.Log("Purchase Info Json:");
                Debug.Log(purchaseInfo);
                Debug.Log("---------------------");
                Debug.Log("Signature:");
                Debug.Log(signature);
                Debug.Log("---------------------");
                Debug.Log("---------------------");
                Debug.Log("---------------------");
            }

            // Receipts are always read with hyphenated keys. If "purchase-info" is absent or not a
            // string, this gets an empty string and returns null.
            return ParsePurchaseInfo(purchaseInfo, false);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error parsing receipt: " + ex.ToString());
            return null;
        }
    }

    public static ApplePurchaseInfo ParsePurchaseInfo(string purchaseInfoJson, bool useValidateReceiptIds)
    {
        try
        {
            // Null or empty input returns null without logging an error.
            if (string.IsNullOrEmpty(purchaseInfoJson))
                return null;

            object obj = MiniJSON.jsonDecode(purchaseInfoJson);
            if (!MiniJSON.lastDecodeSuccessful())
                return null;
            if (!(obj is Hashtable))
                return null;
            Hashtable ht = (Hashtable)obj;
            // When useValidateReceiptIds is true, underscore keys are read; when false, hyphenated
            // purchase-info keys are read. app_item_id comes from "item-id" in the hyphenated
            // form, and bid and bvrs use the same key in both forms. A missing key yields 0, an
            // empty string or DateTime.MinValue.
            return new ApplePurchaseInfo
            {
                quantity = MiniJSONUtils.GetInt32(ht, "quantity", 0),
                product_id = MiniJSONUtils.GetString(ht, useValidateReceiptIds ? "product_id" : "product-id", string.Empty),
                transaction_id = MiniJSONUtils.GetString(ht, useValidateReceiptIds ? "transaction_id" : "transaction-id", string.Empty),
                purchase_date = GetDateTime(ht, useValidateReceiptIds ? "purchase_date" : "purchase-date", DateTime.MinValue),
                original_transaction_id = MiniJSONUtils.GetString(ht, useValidateReceiptIds ? "original_transaction_id" : "original-transaction-id", string.Empty),
                original_purchase_date = GetDateTime(ht, useValidateReceiptIds ? "original_purchase_date" : "original-purchase-date", DateTime.MinValue),
                app_item_id = MiniJSONUtils.GetString(ht, useValidateReceiptIds ? "app_item_id" : "item-id", string.Empty),
                version_external_identifier = MiniJSONUtils.GetInt32(ht, useValidateReceiptIds ? "version_external_identifier" : "version-external-identifier", 0),
                bid = MiniJSONUtils.GetString(ht, "bid", string.Empty),
                bvrs = MiniJSONUtils.GetString(ht, "bvrs", string.Empty)
            };
        }
        catch (Exception ex)
        {
            Debug.LogError("Error parsing purchase info: " + ex.ToString());
            return null;
        }
    }

    private static DateTime GetDateTime(Hashtable ht, string key, DateTime defaultValue)
    {
        DateTime dt;
        // Quotes and the "Etc/GMT" zone suffix are stripped first, so a value like "yyyy-MM-dd
        // HH:mm:ss Etc/GMT" reaches TryParse as plain date and time text.
        if (ht.ContainsKey(key) && ht[key] is string && DateTime.TryParse(((string)ht[key]).Replace("\"", string.Empty).Replace("Etc/GMT", string.Empty), out dt))
        {
            // This marks the parsed time as UTC without shifting it, so it compares correctly
            // against DateTime.UtcNow in ValidPurchaseDate.
            dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            return dt;
        }
        else
            return defaultValue;
    }

    private static string AppleJsonToJson(string noJson)
    {
        // Turns the receipt's "key" = "value"; text into JSON by swapping every ';' for ',' and
        // every " = " for " : ". For example, "quantity" = "1"; becomes "quantity" : "1",.
        return noJson.Replace(';', ',').Replace(" = ", " : ");
    }

    public override string ToString()
    {
        return "quantity: " + quantity.ToString() +
            "\nproduct_id: " + product_id +
            "\ntransaction_id: " + transaction_id +
            "\npurchase_date: " + purchase_date.ToString() +
            "\noriginal_transaction_id: " + original_transaction_id +
            "\noriginal_purchase_date: " + original_purchase_date.ToString() +
            "\napp_item_id: " + app_item_id +
            "\nversion_external_identifier: " + version_external_identifier.ToString() +
            "\nbid: " + bid +
            "\nbvrs: " + bvrs +
            "\n";
    }

    // Make sure the Purchase date is not more than a day ahead of now.
    public bool ValidPurchaseDate()
    {
        // A missing or unparseable date (MinValue) passes. Otherwise only dates less than 24 hours
        // ahead of now pass: a date 30 hours ahead fails, and any past date passes.
        return purchase_date == DateTime.MinValue || (purchase_date - DateTime.UtcNow).TotalHours < 24;
    }

    // Make sure the Bundle Identifier was for this game.
    public bool ValidBundleIdentifier()
    {
        // An empty or missing bundle identifier passes.
        return string.IsNullOrEmpty(bid) || bid == "com.example.skiingfred";
    }

    /// <summary>
    /// Fields that were absent from the receipt never cause this check to fail.
    /// </summary>
    public bool Valid()
    {
        return ValidPurchaseDate() && ValidBundleIdentifier();
    }
}

using System.Collections;
using System.Collections.Generic;

public static class MiniJSONUtils
{
	public static void SetString(Dictionary<string, string> ht, string key, string value)
	{
		ht[key] = value;
	}

	/// <summary>
	/// Stored as decimal text.
	/// </summary>
	public static void SetInt32(Dictionary<string, string> ht, string key, int value)
	{
		ht[key] = value.ToString();
	}

	public static string GetString(Hashtable ht, string key, string defaultValue)
	{
		return ht[key] is string ? (string)ht[key] : defaultValue;
	}

	/// <summary>
	/// Reads a number, or a string holding one, e.g. "quantity" = "1" in a receipt.
	/// </summary>
	public static int GetInt32(Hashtable ht, string key, int defaultValue)
	{
		object value = ht[key];
		int result;
		if (value is double)
		{
			return (int)(double)value;
		}
		if (value is string && int.TryParse((string)value, out result))
		{
			return result;
		}
		return defaultValue;
	}
}

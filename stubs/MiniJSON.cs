using System;
using System.Collections;
using System.Text.Encodings.Web;
using System.Text.Json;

/// <summary>
/// Stand-in for the MiniJSON plug-in, handing on to System.Text.Json: objects decode as Hashtable,
/// arrays as ArrayList and numbers as double; trailing commas are accepted.
/// </summary>
public static class MiniJSON
{
	static readonly JsonSerializerOptions encodeOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	static bool lastDecode;

	public static object jsonDecode(string json)
	{
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
			{
				lastDecode = true;
				return ToObject(doc.RootElement);
			}
		}
		catch (Exception)
		{
			lastDecode = false;
			return null;
		}
	}

	public static bool lastDecodeSuccessful()
	{
		return lastDecode;
	}

	public static string jsonEncode(object json)
	{
		return JsonSerializer.Serialize(json, encodeOptions);
	}

	static object ToObject(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable table = new Hashtable();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					table[property.Name] = ToObject(property.Value);
				}
				return table;
			case JsonValueKind.Array:
				ArrayList list = new ArrayList();
				foreach (JsonElement item in element.EnumerateArray())
				{
					list.Add(ToObject(item));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				return element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}
}

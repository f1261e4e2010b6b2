/*
 * Extension helpers for MD5 hashing and base64 conversion that go through UTF-8 text, except
 * ASCIIGetString, which decodes the bytes as ASCII.
 */
using System;
using System.Security.Cryptography;
using System.Text;

public static class StringUtil
{
	/// <summary>
	/// MD5 of the UTF-8 bytes.
	/// </summary>
	public static byte[] Hash(this string text)
	{
		return MD5.HashData(Encoding.UTF8.GetBytes(text));
	}

	/// <summary>
	/// For example, "abc" becomes "YWJj".
	/// </summary>
	public static string EncodeTo64(this string text)
	{
		return Encoding.UTF8.GetBytes(text).EncodeTo64();
	}

	public static string EncodeTo64(this byte[] data)
	{
		return Convert.ToBase64String(data);
	}

	public static string DecodeFrom64(this string base64)
	{
		// Input that is not valid base64 throws a FormatException before any UTF-8 decoding
		// happens.
		return Encoding.UTF8.GetString(base64.DecodeFrom64ToByteArray());
	}

	public static byte[] DecodeFrom64ToByteArray(this string base64)
	{
		return Convert.FromBase64String(base64);
	}

	public static string ASCIIGetString(this byte[] data)
	{
		return Encoding.ASCII.GetString(data);
	}
}

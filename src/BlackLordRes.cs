/// <summary>
/// Answer of a backend command: res is true with the result, or false with the error message.
/// </summary>
public delegate void BlackLordRes(bool res, string result);

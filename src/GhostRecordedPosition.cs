using UnityEngine;

/// <summary>
/// Where the ghost was, TimeMs after the start of the run.
/// </summary>
public struct GhostRecordedPosition
{
	public int TimeMs;
	public Vector3 Position;
}

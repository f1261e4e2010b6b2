/*
 * Turns a recorded ghost path into bytes and back with BinaryWriter and BinaryReader, so Serialize
 * and Deserialize must keep the same field order.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// A recorded path as bytes: the count, then time and x, y, z of each position.
/// </summary>
public static class GhostRecorderSerializer
{
	public static byte[] Serialize(GhostRecordedPosition[] path)
	{
		MemoryStream stream = new MemoryStream();
		using (BinaryWriter writer = new BinaryWriter(stream))
		{
			// Each position then takes 16 bytes after this 4-byte count, so a path of one position
			// gives 20 bytes.
			writer.Write(path.Length);
			foreach (GhostRecordedPosition p in path)
			{
				writer.Write(p.TimeMs);
				writer.Write(p.Position.x);
				writer.Write(p.Position.y);
				writer.Write(p.Position.z);
			}
		}
		// ToArray still works after the writer has closed the stream, which is why it is called
		// outside the using block.
		return stream.ToArray();
	}

	public static GhostRecordedPosition[] Deserialize(byte[] data)
	{
		using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
		{
			// The count read first sizes the array; data shorter than the count promises ends in
			// an EndOfStreamException.
			GhostRecordedPosition[] path = new GhostRecordedPosition[reader.ReadInt32()];
			for (int i = 0; i < path.Length; ++i)
			{
				path[i].TimeMs = reader.ReadInt32();
				path[i].Position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			}
			return path;
		}
	}
}

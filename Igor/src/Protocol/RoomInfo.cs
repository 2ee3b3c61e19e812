/*
 * Reads and writes a room record over a binary stream. A four-flag presence bit field comes first,
 * then each present field in a fixed order: id, name, player count, locked. Write refuses a null
 * Name.
 */
using Igor;
using System.IO;

namespace Protocol
{
	public class RoomInfo : Igor.IReadable, Igor.IWritable
	{
		public System.UInt32 RoomId { get; set; }
		public string Name { get; set; }
		public System.Byte PlayersCount { get; set; }
		public bool Locked { get; set; }

		public RoomInfo()
		{
		}

		public void Write(BinaryWriter w)
		{
			var bitField = new BitField(new bool[] { true, Name != null, true, true });
			bitField.Write(w);
			Igor.Write.UInt(w, RoomId);
			if (Name != null)
				Igor.Write.String(w, Name);
			else throw new System.ArgumentNullException("Name");
			Igor.Write.Byte(w, PlayersCount);
			Igor.Write.Bool(w, Locked);
		}

		public void Read(BinaryReader r)
		{
			var bitField = new BitField(4);
			bitField.Read(r);
			// A field whose flag is clear keeps its current value, except Name, which is reset to
			// null.
			if (bitField[0])
				RoomId = Igor.Read.UInt(r);
			if (bitField[1])
				Name = Igor.Read.String(r);
			else Name = null;
			if (bitField[2])
				PlayersCount = Igor.Read.Byte(r);
			if (bitField[3])
				Locked = Igor.Read.Bool(r);
		}
	}
}

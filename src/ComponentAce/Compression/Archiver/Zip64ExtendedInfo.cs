/*
 * Holds the 64-bit sizes, local header offset and start disk carried in a Zip64 extra field,
 * packed as a 28-byte little-endian payload that excludes its own header ID and size.
 */
using System.IO;

namespace ComponentAce.Compression.Archiver
{
	internal struct Zip64ExtendedInfo
	{
		// headerID			-> separate data.
		// dataSize			-> separate Data.
		public long		uncompSize;
		public long		compSize;
		public long		relOffsetLH;
		public uint		diskNumberStart;

		public void Reset()
		{
			this.uncompSize = 0;
			this.compSize = 0;
			this.relOffsetLH = 0;
			this.diskNumberStart = 0;
		}

		/// <summary>
		/// Three 8-byte longs plus 4 bytes for diskNumberStart give 28.
		/// </summary>
		public static int SizeOf(){ return 28; }

		public byte[] GetBytes()
		{
			byte[] res = new byte[Zip64ExtendedInfo.SizeOf()];
			MemoryStream mstr = new MemoryStream(res);
			BinaryWriter	srm = new BinaryWriter(mstr);
			srm.Write(this.uncompSize); 
			srm.Write(this.compSize);
			srm.Write(this.relOffsetLH);
			srm.Write(this.diskNumberStart);			
			return res;
		}

		/// <summary>
		/// All four fields are read every time, so the source needs 28 bytes after offset.
		/// </summary>
		public void LoadFromByteArray(byte[] source, uint offset)
		{
			MemoryStream mstr = new MemoryStream(source);
			mstr.Position = offset;
			BinaryReader	rdr = new BinaryReader(mstr);
			this.uncompSize = rdr.ReadInt64();
			this.compSize = rdr.ReadInt64();
			this.relOffsetLH = rdr.ReadInt64();
			this.diskNumberStart = rdr.ReadUInt32();
		}
	}
}

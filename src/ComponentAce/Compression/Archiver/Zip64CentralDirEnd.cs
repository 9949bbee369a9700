/*
 * Mirrors the 64-bit end-of-central-directory record: values live in the struct, GetBytes packs
 * them into a fixed 56-byte little-endian block, and LoadFromByteArray reads the same layout from
 * a buffer at a given offset. Both methods must keep the same field order for a round trip to
 * return equal values.
 */
using System.IO;

namespace ComponentAce.Compression.Archiver
{
	internal struct Zip64CentralDirEnd
	{
		public uint		signature;
		public long		centralDirEndSize;
		public ushort	versionMadeBy;
		public ushort	versionNeededToExtract;
		public uint		diskNumber;
		public uint		startDiskNumber;
		public long 	entriesOnDisk;
		public long 	entriesCentralDir;
		public long		centralDirSize;
		public long		offsetStartDir;

		public void Reset()
		{
			this.signature = 0;
			this.centralDirEndSize = 0;
			this.versionMadeBy = 0;
			this.versionNeededToExtract = 0;
			this.diskNumber	= 0;
			this.startDiskNumber = 0;
			this.entriesOnDisk = 0;
			this.entriesCentralDir = 0;
			this.centralDirSize = 0;
			this.offsetStartDir = 0;
		}

		/// <summary>
		/// 4 (signature) + 8 (record size) + 2 + 2 (versions) + 4 + 4 (disk numbers) + 4 × 8 (two
		/// entry counts, directory size and offset) = 56.
		/// </summary>
		public static int SizeOf(){ return 56; }

		public byte[] GetBytes()
		{
			byte[] res = new byte[Zip64CentralDirEnd.SizeOf()];
			MemoryStream mstr = new MemoryStream(res);
			BinaryWriter	srm = new BinaryWriter(mstr);
			srm.Write(this.signature); 
			srm.Write(this.centralDirEndSize);
			srm.Write(this.versionMadeBy);
			srm.Write(this.versionNeededToExtract);
			srm.Write(this.diskNumber);
			srm.Write(this.startDiskNumber);
			srm.Write(this.entriesOnDisk);
			srm.Write(this.entriesCentralDir); 
			srm.Write(this.centralDirSize); 
			srm.Write(this.offsetStartDir); 
			return res;
		}

		/// <summary>
		/// The signature is not checked; BinaryReader throws EndOfStreamException if fewer than 56
		/// bytes follow offset.
		/// </summary>
		public void LoadFromByteArray(byte[] source, uint offset)
		{
			MemoryStream mstr = new MemoryStream(source);
			mstr.Position = offset;
			BinaryReader	rdr = new BinaryReader(mstr);
			this.signature = rdr.ReadUInt32();
			this.centralDirEndSize = rdr.ReadInt64();
			this.versionMadeBy = rdr.ReadUInt16();
			this.versionNeededToExtract = rdr.ReadUInt16();
			this.diskNumber = rdr.ReadUInt32();
			this.startDiskNumber = rdr.ReadUInt32();
			this.entriesOnDisk = rdr.ReadInt64();
			this.entriesCentralDir = rdr.ReadInt64();
			this.centralDirSize = rdr.ReadInt64();
			this.offsetStartDir = rdr.ReadInt64();
		}

	}
}

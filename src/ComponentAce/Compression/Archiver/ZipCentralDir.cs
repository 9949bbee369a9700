/*
 * Mirrors the fixed 46-byte part of a central-directory file header; GetBytes and
 * LoadFromByteArray convert it to and from little-endian bytes in one shared field order. The file
 * name, extra field and comment that follow the fixed part are not read or written here:
 * nameLength, extraLength and commentLength only say how many bytes of each come after it, so with
 * lengths 8, 0 and 0 the next header starts 54 bytes past offset.
 */
using System.IO;

namespace ComponentAce.Compression.Archiver
{
	internal struct ZipCentralDir
	{
		public uint		signature;
		public ushort	versionMadeBy;
		public ushort	extractVersion;
		public ushort	genPurposeFlag;
		public ushort	compMethod;
		public ushort	lastModTime;
		public ushort	lastModDate;
		public uint 	crc32;
		public uint 	compSize;
		public uint 	uncompSize;
		public ushort	nameLength;
		public ushort	extraLength;
		public ushort	commentLength;
		public ushort	diskNumberStart;
		public ushort	internalAttr;
		/// <summary>
		/// Held as FileAttributes but stored on disk as a 32-bit value; the casts in GetBytes and
		/// LoadFromByteArray pass the raw bits through unchanged.
		/// </summary>
		public FileAttributes externalAttr;
		public uint		relOffsetLH;

		public void Reset()
		{
			this.signature = 0;
			this.versionMadeBy = 0;
			this.extractVersion = 0;
			this.genPurposeFlag = 0;
			this.compMethod = 0;
			this.lastModTime = 0;
			this.lastModDate = 0;
			this.crc32 = 0;
			this.compSize = 0;
			this.uncompSize = 0;
			this.nameLength = 0; 
			this.extraLength = 0; 
			this.commentLength = 0; 
			this.diskNumberStart = 0;
			this.internalAttr = 0;
			this.externalAttr = 0;
			this.relOffsetLH = 0; 
		}

		/// <summary>
		/// 4 (signature) + 6 × 2 (versions, flag, method, time, date) + 3 × 4 (CRC and sizes) + 5 ×
		/// 2 (lengths, disk, internal attributes) + 2 × 4 (external attributes, offset) = 46.
		/// </summary>
		public static int SizeOf(){ return 46; }

		public byte[] GetBytes()
		{
			byte[] res = new byte[ZipCentralDir.SizeOf()];
			MemoryStream mstr = new MemoryStream(res);
			BinaryWriter	srm = new BinaryWriter(mstr);
			srm.Write(this.signature); 
			srm.Write(this.versionMadeBy);
			srm.Write(this.extractVersion);
			srm.Write(this.genPurposeFlag);
			srm.Write(this.compMethod);
			srm.Write(this.lastModTime); 
			srm.Write(this.lastModDate);
			srm.Write(this.crc32);
			srm.Write(this.compSize); 
			srm.Write(this.uncompSize);
			srm.Write(this.nameLength); 
			srm.Write(this.extraLength); 
			srm.Write(this.commentLength); 
			srm.Write(this.diskNumberStart);
			srm.Write(this.internalAttr);
			srm.Write((uint)this.externalAttr);
			srm.Write(this.relOffsetLH);
			return res;
		}

		/// <summary>
		/// The signature is not checked; reading throws EndOfStreamException when fewer than 46
		/// bytes follow offset.
		/// </summary>
		public void LoadFromByteArray(byte[] source, uint offset)
		{
			MemoryStream mstr = new MemoryStream(source);
			mstr.Position = offset;
			BinaryReader	rdr = new BinaryReader(mstr);
			this.signature = rdr.ReadUInt32();
			this.versionMadeBy = rdr.ReadUInt16();
			this.extractVersion = rdr.ReadUInt16();
			this.genPurposeFlag = rdr.ReadUInt16();
			this.compMethod = rdr.ReadUInt16();
			this.lastModTime = rdr.ReadUInt16();
			this.lastModDate = rdr.ReadUInt16();
			this.crc32 = rdr.ReadUInt32();
			this.compSize = rdr.ReadUInt32();
			this.uncompSize = rdr.ReadUInt32();
			this.nameLength = rdr.ReadUInt16();
			this.extraLength = rdr.ReadUInt16();
			this.commentLength = rdr.ReadUInt16();
			this.diskNumberStart = rdr.ReadUInt16();
			this.internalAttr = rdr.ReadUInt16();
			this.externalAttr = (FileAttributes)rdr.ReadUInt32();
			this.relOffsetLH = rdr.ReadUInt32();
		}

	}
}

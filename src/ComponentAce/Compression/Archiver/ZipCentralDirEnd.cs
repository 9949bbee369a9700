using System.IO;

namespace ComponentAce.Compression.Archiver
{
	/// <summary>
	/// Fixed 22-byte end record: 4 + 4×2 + 2×4 + 2. The comment bytes themselves follow it and are
	/// not part of it.
	/// </summary>
	internal struct ZipCentralDirEnd
	{
		public uint		signature; // Signature
		public ushort	diskNumber; // Disk number
		public ushort	startDiskNumber; // Start Disk Number
		/// <summary>
		/// The 16-bit counts cap at 65535 entries, and the 32-bit size and offset fields cap at 4
		/// GB.
		/// </summary>
		public ushort	entriesOnDisk; // Number of entries on this disk
		public ushort	entriesCentralDir; // Number of entries in central directory
		public uint		centralDirSize; // Size of central directory
		public uint		offsetStartDir; // Offset to start of central dir
		public ushort	commentLength ; // ZIP file comment length

		public void Reset()
		{
			this.signature = 0;
			this.diskNumber	= 0;
			this.startDiskNumber = 0;
			this.entriesOnDisk = 0;
			this.entriesCentralDir = 0;
			this.centralDirSize = 0;
			this.offsetStartDir = 0;
			this.commentLength = 0; 
		}

		/// <summary>
		/// 22 includes commentLength but no comment text.
		/// </summary>
		public static int SizeOf(){ return 22; }

		public byte[] GetBytes()
		{
			byte[] res = new byte[ZipCentralDirEnd.SizeOf()];
			MemoryStream mstr = new MemoryStream(res);
			BinaryWriter	srm = new BinaryWriter(mstr);
			srm.Write(this.signature); // Signature
			srm.Write(this.diskNumber); // Disk number
			srm.Write(this.startDiskNumber); // Start Disk Number
			srm.Write(this.entriesOnDisk); // Number of entries on this disk
			srm.Write(this.entriesCentralDir); // Number of entries in central directory
			srm.Write(this.centralDirSize); // Size of central directory
			srm.Write(this.offsetStartDir); // Offset to start of central dir
			srm.Write(this.commentLength); // ZIP file comment length
			return res;
		}

		/// <summary>
		/// Reads 22 bytes from offset, and throws EndOfStreamException if fewer remain.
		/// </summary>
		public void LoadFromByteArray(byte[] source, uint offset)
		{
			MemoryStream mstr = new MemoryStream(source);
			mstr.Position = offset;
			BinaryReader	rdr = new BinaryReader(mstr);
			this.signature = rdr.ReadUInt32();
			this.diskNumber = rdr.ReadUInt16();
			this.startDiskNumber = rdr.ReadUInt16();
			this.entriesOnDisk = rdr.ReadUInt16();
			this.entriesCentralDir = rdr.ReadUInt16();
			this.centralDirSize = rdr.ReadUInt32();
			this.offsetStartDir = rdr.ReadUInt32();
			this.commentLength = rdr.ReadUInt16();
		}

	}
}

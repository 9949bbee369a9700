/*
 * Mirrors the 20-byte locator record that gives the file position of the 64-bit
 * end-of-central-directory record, converting it to and from little-endian bytes in one field
 * order.
 */
using System.IO;

namespace ComponentAce.Compression.Archiver
{
	internal struct Zip64CentralDirEndLocator
	{
		public uint		signature;
		public uint		startDiskNumber;
		public long		offsetStartDirEnd;
		public uint		totalNumberOfDisks;

		public void Reset()
		{
			this.signature = 0;
			this.startDiskNumber = 0;
			this.offsetStartDirEnd = 0;
			this.totalNumberOfDisks = 0;
		}

		/// <summary>
		/// 4 + 4 + 8 + 4 bytes for signature, start disk, offset and disk count.
		/// </summary>
		public static int SizeOf(){ return 20; }

		/// <summary>
		/// No signature check is made, and a source with fewer than 20 bytes after offset makes the
		/// reader throw.
		/// </summary>
		public void LoadFromByteArray(byte[] source, uint offset)
		{
			MemoryStream mstr = new MemoryStream(source);
			mstr.Position = offset;
			BinaryReader	rdr = new BinaryReader(mstr);
			this.signature = rdr.ReadUInt32();	
			this.startDiskNumber = rdr.ReadUInt32();
			this.offsetStartDirEnd = rdr.ReadInt64();
			this.totalNumberOfDisks = rdr.ReadUInt32(); 
		}

		public byte[] GetBytes()
		{
			byte[] res = new byte[Zip64CentralDirEndLocator.SizeOf()];
			MemoryStream mstr = new MemoryStream(res);
			BinaryWriter	srm = new BinaryWriter(mstr);
			srm.Write(this.signature); 
			srm.Write(this.startDiskNumber);
			srm.Write(this.offsetStartDirEnd);
			srm.Write(this.totalNumberOfDisks);
			return res;
		}
	}
}

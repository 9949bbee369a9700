/*
 * Holds one extra-field record: a 16-bit header ID, a 16-bit size and a payload, written out as
 * little-endian bytes by GetBytes and parsed back by LoadFromByteArray.
 */
using System;
using System.IO;

namespace ComponentAce.Compression.Archiver
{
	internal class ExtraFieldDataBlock
	{
		public ushort	headerID;
		public ushort	dataSize;
		public byte[]	pData;

		public void Reset()
		{
			this.headerID = 0;
			this.dataSize = 0;
			this.pData = null;
		}

		/// <summary>
		/// Four bytes for the two ushort fields plus the payload length; a 28-byte payload gives
		/// 32.
		/// </summary>
		public int SizeOf()
		{
			if (this.pData != null)
				return (4 + this.pData.Length);
			else
				return 4;
		}


		public byte[] GetBytes()
		{
			byte[] res = new byte[this.SizeOf()];
			MemoryStream mstr = new MemoryStream(res);
			BinaryWriter srm = new BinaryWriter(mstr);
			srm.Write(this.headerID); 
			srm.Write(this.dataSize);
			if (this.pData != null)
				srm.Write(this.pData);
			return res;
		}

		public void LoadFromByteArray(byte[] source, uint offset)
		{
			MemoryStream mstr = new MemoryStream(source);
			mstr.Position = offset;
			BinaryReader rdr = new BinaryReader(mstr);
			this.headerID = rdr.ReadUInt16();
			this.dataSize = rdr.ReadUInt16();
			// The payload is every byte from offset + 4 to the end of source, whatever dataSize
			// holds; a 40-byte source read at offset 8 gives 28 bytes.
			this.pData = new byte[source.Length - offset - 4];
			Array.Copy(source, (int)offset + 4, this.pData, 0, this.pData.Length);
		}
	}
}

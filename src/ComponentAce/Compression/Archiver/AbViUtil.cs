/*
 * Builds and parses a record that holds a file name as UTF-16 text: a 32-bit signature, the name
 * length in characters, then two bytes per character. It can also prefix two 16-bit values that
 * give a tag and the size of what follows. The search record class only groups the fields of one
 * search and has no behaviour of its own.
 */
using ComponentAce.Compression.Exception;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ComponentAce.Compression.Archiver
{
    internal struct UnicodeFileNameExtendedInfo
    {
        public const int unicodeSignature = 0x5843554E;
        public int signature;
        public int filenameLength;
        private string filename;
        public string Filename
        {
            get { return filename; }
            set
            {
                filename = value;
                // Length counts UTF-16 code units, so it matches the two bytes per character that
                // Encoding.Unicode writes.
                filenameLength = value.Length;
            }
        }
        public void Reset()
        {
            signature = unicodeSignature;
            filenameLength = 0;
            filename = null;
        }

        public int SizeOf()
        {
            // For the name "ab" this gives 4 + 4 + 2 * 2 = 12 bytes.
            return sizeof(int) + sizeof(int) + filenameLength * sizeof(Char);
        }

        public byte[] GetBytes()
        {
            byte[] bytes = new byte[this.SizeOf()];

            BinaryWriter writer = new BinaryWriter(new MemoryStream(bytes));
            // The constant is written here, not the signature field, so a signature read by
            // LoadFromByteArray is not carried into the output.
            writer.Write(unicodeSignature);
            writer.Write(filenameLength);
            writer.Write(Encoding.Unicode.GetBytes(this.filename));
            return bytes;
        }

        public void LoadFromByteArray(byte[] source, uint offset)
        {
            MemoryStream ms = new MemoryStream(source);
            ms.Position = offset;
            BinaryReader reader = new BinaryReader(ms);
            this.signature = reader.ReadInt32();
            this.filenameLength = reader.ReadInt32();
            // The stored length is in characters, hence the doubling; if the source ends early,
            // ReadBytes returns fewer bytes and only those are decoded.
            byte[] u = reader.ReadBytes(filenameLength * sizeof(char));
            this.filename = Encoding.Unicode.GetString(u, 0, u.Length);
        }

        public byte[] GetBytesWithHeader()
        {
            byte[] bytes = new byte[sizeof(short) + sizeof(short) + sizeof(int) + sizeof(int) + filenameLength * sizeof(Char)];

            BinaryWriter writer = new BinaryWriter(new MemoryStream(bytes));
            writer.Write((UInt16)0x554E);
            // This size excludes the two 16-bit values themselves: for "ab" it is 12, and the
            // whole buffer is 16 bytes.
            writer.Write((UInt16)(filenameLength * sizeof(Char) + sizeof(int) + sizeof(int)));
            writer.Write(unicodeSignature);
            writer.Write(filenameLength);
            writer.Write(Encoding.Unicode.GetBytes(filename));
            return bytes;
        }
    }

    internal class InternalSearchRec
    {
        public int ItemNo;
        public string CFindMask;
        public bool FWildCards;
        public int FFindAttr;
        public string ExclusionMask;
        public bool UseProperties;

        public InternalSearchRec()
        {
        }
    }


}

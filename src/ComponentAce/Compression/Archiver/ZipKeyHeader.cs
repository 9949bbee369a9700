/*
 * Keeps a fixed 12-byte block that can be filled from a larger buffer, read or set byte by byte,
 * copied out, or reset to zeros.
 */
using System;

namespace ComponentAce.Compression.Archiver
{
   public class ZipKeyHeader
   {
      internal byte[] fArray = new byte[12];

      public byte this[int index]
      {
        get{return fArray[index];}
        set{fArray[index] = value;}
      }

      public static int SizeOf()
      {
        return 12;
      }

      public void
      LoadFromByteArray(byte[] tb,
                        uint   offset)
      {
        // Needs at least 12 bytes from offset onward in tb, otherwise Array.Copy throws.
        Array.Copy(tb, offset, fArray, 0, 12);
      }

      public byte[] GetBytes()
      {
        byte[] b;

        b = new byte[12];

        Array.Copy(fArray, 0, b, 0, 12);

        return b;
      }

      public void Reset()
      {
        fArray = new byte[12];
      }

   }
}

/*
 * Wraps three long values, read and written by index 0 through 2.
 */
namespace ComponentAce.Compression.Archiver 
{
   public class ZipKey
   {
      internal long[] fArray = new long[3];
      public long this[int index] 
      {
         get {return fArray[index]; }
         set {fArray[index] = value;}
      }
   }
}

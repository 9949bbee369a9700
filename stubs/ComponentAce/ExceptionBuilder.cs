// Stand-in: the part of the archiver's exception support that the first commit calls (DirArray).
// Not served by any registry; written from its callers.
namespace ComponentAce.Compression.Exception
{
    /// <summary>
    /// Error codes of the archiver's own exceptions.
    /// </summary>
    public enum ArchiverExceptionEnum
    {
        DirArraySetItem,
        DirArrayGetItem,
        DirArrayDeleteItem
    }

    /// <summary>
    /// Makes the exception to throw for an error code.
    /// </summary>
    public static class ExceptionBuilder
    {
        public static System.Exception Exception(ArchiverExceptionEnum code)
        {
            return new System.IndexOutOfRangeException("Archiver error " + (int)code + ": " + code);
        }
    }
}

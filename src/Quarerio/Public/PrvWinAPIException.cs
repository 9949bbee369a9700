using System;
using System.Runtime.InteropServices;
using System.Text;
using Quarerio.Public.Exceptions;


namespace Quarerio.Public
{
    internal class PrvWinAPIException : TMy_Exception
    {
        /// <summary>
        /// Mask used to tell an atom (upper 16 bits zero) from a real pointer.
        /// </summary>
        private const int HIWORDMASK = unchecked((int)0xffff0000);

        public int win32Error;

        /// <summary>
        /// The message is built from the last Win32 error, so this must be constructed right after
        /// the failing call, before any other native call that can overwrite it.
        /// </summary>
        public PrvWinAPIException(string message, ExceptCodeWinAPI code)
            : base(message + ": " + GetErrorMessage(Marshal.GetLastWin32Error()), ExceptionClass.FileIO, (int)code)
        {
            // Read a second time; it equals the code in the message, because LocalFree does not
            // record a last error of its own.
            win32Error = Marshal.GetLastWin32Error();
        }

        //наличие точки с запятой указывает на то, что метод не реализован, такие методы используются DllImport 
        [DllImport("coredll.dll", EntryPoint = "FormatMessageW")]
        private static extern int FormatMessageCE(
                FormatMessageFlags dwFlags,
                int lpSource,
                int dwMessageId,
                int dwLanguageId,
                out IntPtr lpBuffer,
                int nSize,
                int[] Arguments);

        [DllImport("kernel32.dll", EntryPoint = "FormatMessageW")]
        private static extern int FormatMessageWIN(
                FormatMessageFlags dwFlags,
                int lpSource,
                int dwMessageId,
                int dwLanguageId,
                out IntPtr lpBuffer,
                int nSize,
                int[] Arguments);

        [DllImport("coredll.dll", EntryPoint = "LocalFree", SetLastError = false)]
        private static extern IntPtr LocalFreeCE(IntPtr hMem);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = false)]
        private static extern IntPtr LocalFreeWIN(IntPtr hMem);

        private static string GetErrorMessage(int errorNumber)
        {
            IntPtr msgBuff;

            // AllocateBuffer makes the system allocate msgBuff; it must be released with
            // LocalFree, which FreeHGlobal does.
            int len = FormatMessage(
                FormatMessageFlags.AllocateBuffer | FormatMessageFlags.FromSystem | FormatMessageFlags.IgnoreInserts,
                                        0,
                                        errorNumber,
                                        0,
                                        out msgBuff,
                                        0,
                                        null);

            // Zero length means no text for this code; only the number is returned, in decimal and
            // hex, and nothing is freed.
            if (len == 0)
            {
                return "Error " + errorNumber + " (0x" + errorNumber.ToString("X") + ")";
            }

            // len is in characters, so the copy converts it to bytes.
            string errMsg = PtrToStringUni(msgBuff, 0, len);

            string result = String.Format("(0x{0:X}) {1}", errorNumber, errMsg);

            // Freed only after the string has been copied into managed memory.
            FreeHGlobal(msgBuff);

            return result;
        }

        //Copy the contents of a 16bit Unicode null terminated string to a managed String
        private static string PtrToStringUni(IntPtr ptr, int ofs, int len)
        {
            // With 2-byte characters, len 10 gives 20 bytes.
            int realLen = len * Marshal.SystemDefaultCharSize;
            byte[] changeArray = new byte[realLen];
            // ToInt32 cuts the pointer to 32 bits, so this assumes a 32-bit process.
            Marshal.Copy(new IntPtr(ptr.ToInt32() + ofs), changeArray, 0, realLen);

            string retvalue = Encoding.Unicode.GetString(changeArray, 0, realLen);

            // Cuts the text at the first null character, if there is one.
            int index = retvalue.IndexOf('\0');

            // If the null characters is found, return the cut string.
            if (index > -1)
            {
                retvalue = retvalue.Substring(0, index);
            }

            return retvalue;
        }

        // Free memory that used for storing string (allocated in Kernel32.FormatMessage)
        private static void FreeHGlobal(IntPtr hGlobal)
        {
            // Values with the upper 16 bits clear are not freed; an ArgumentException is thrown
            // instead.
            if (IsNotWin32Atom(hGlobal))
            {
                LocalFree(hGlobal);
            }
            else
            {
                throw new ArgumentException("hGlobal is not an unmanaged atom.");
            }
        }

        /// <summary>
        /// Check pointer is Cleat of NOT
        /// </summary>
        /// <param name="ptr"></param>
        /// <returns></returns>
        private static bool IsNotWin32Atom(IntPtr ptr)
        {
            long lPtr = ptr.ToInt64();
            return !(0L == (lPtr & HIWORDMASK));
        }

        #region   P U B L I C     S T A T I C    M E T H O D S
        /// <summary>
        /// Proc (API), that get Error String by Error Number
        /// </summary>
        /// <param name="dwFlags"></param>
        /// <param name="lpSource"></param>
        /// <param name="dwMessageId"></param>
        /// <param name="dwLanguageId"></param>
        /// <param name="lpBuffer"></param>
        /// <param name="nSize"></param>
        /// <param name="Arguments"></param>
        /// <returns></returns>
        public static int FormatMessage(
                FormatMessageFlags dwFlags,
                int lpSource,
                int dwMessageId,
                int dwLanguageId,
                out IntPtr lpBuffer,
                int nSize,
                int[] Arguments)
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
                return FormatMessageCE(dwFlags,
                    lpSource,
                    dwMessageId,
                    dwLanguageId,
                    out lpBuffer,
                    nSize,
                    Arguments);
            else
                return FormatMessageWIN(dwFlags,
                    lpSource,
                    dwMessageId,
                    dwLanguageId,
                    out lpBuffer,
                    nSize,
                    Arguments);
        }

        /// <summary>
        /// Frees the specified local memory object and invalidates its handle.
        /// </summary>
        /// <param name="hMem">Handle to the local memory object</param>
        /// <returns></returns>
        public static IntPtr LocalFree(IntPtr hMem)
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
                return LocalFreeCE(hMem);
            else
                return LocalFreeWIN(hMem);
        }
        #endregion   P U B L I C     S T A T I C    M E T H O D S
    }
}

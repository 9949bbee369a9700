/*
 * Exposes a native Win32 file handle as a System.IO.Stream through P/Invoke, choosing coredll.dll
 * on any platform other than Win32NT and kernel32.dll otherwise. CreateFile opens the handle and
 * caches the file size. Read, Write, Seek, SetLength and the Position setter then maintain _Length
 * and _Position themselves instead of querying the OS. Those methods and Flush validate the handle
 * through CheckHandle before any native call. Native failures in the instance methods and the
 * attribute helpers become a PrvWinAPIException pairing an ExceptMessWinAPI text with an
 * ExceptCodeWinAPI code. Close releases the handle and resets the cached state.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Quarerio.Public
{
    /// <summary>
    /// Summary description for PrvFileStream.
    /// </summary>
    public class PrvFileStream : Stream
    {
        /// <summary>
        /// Zero means no file is open: the parameterless constructor and Close leave it zero, and
        /// CheckHandle rejects both zero and InvalidHandle.
        /// </summary>
        private IntPtr _hFile = IntPtr.Zero;
        private string _fileName = String.Empty;
        
        //  image file's data size, in bytes
        private long    _Length;
        //  current position in the image file,
        //  in bytes from file start
        private long    _Position;

        #region  C O N S T R U C T O R    /    D E S T R U C T O R   
        /// <summary>
        /// Leaves the stream closed, so CreateFile must be called before any read, write, seek or
        /// flush, or CheckHandle throws IncorrectHandle.
        /// </summary>
        public PrvFileStream()
            { }

        public PrvFileStream(string fileName, FileModeEx mode, FileAccessEx access, FileShareEx share)
        {
            CreateFile(fileName, mode, access, share);
        }

        public PrvFileStream(string fileName, FileAccessEx access)
        {
            CreateFile(fileName, access);
        }

        /// <summary>
        /// Read access opens only an existing file, so CreateFile fails if the file is absent. Any
        /// other access uses OpenAlways, which creates the file when it is missing. Sharing here is
        /// always FileShareEx.None.
        /// </summary>
        public void CreateFile(string fileName, FileAccessEx access)
        {
            if (access == FileAccessEx.Read)
                CreateFile(fileName, FileModeEx.OpenExisting, access, FileShareEx.None);
            else
                CreateFile(fileName, FileModeEx.OpenAlways, access, FileShareEx.None);
        }

        /// <summary>
        /// The FileModeEx, FileAccessEx and FileShareEx values are cast straight to the native
        /// disposition, access and share arguments, so their numeric values must match the Win32
        /// constants. The file is opened with the write-through flag.
        /// </summary>
        public void CreateFile(string fileName, FileModeEx mode, FileAccessEx access, FileShareEx share)
        {
            // Created a file 
            _hFile = (IntPtr)CreateFile(fileName,
                      (UInt32)access,
                       (UInt32)share,
                        0,              // default security
                        (UInt32)mode,
                       (UInt32)FileFlagsEx.WriteThrough,
                        0);             // no attr. template

            // CreateFile reports failure with INVALID_HANDLE_VALUE, the -1 held by InvalidHandle.
            // After this throw _hFile still holds -1, so IsOpen reads false.
            if (_hFile == (IntPtr)InvalidHandle)
            {
                throw new PrvWinAPIException(ExceptMessWinAPI.FailedCreateFile, ExceptCodeWinAPI.FailedCreateFile);
            }

            // Get the low-order doubleword of the file size 
            int sizeHigh = 0;
            // GetFileSize signals failure with INVALID_FILE_SIZE (0xFFFFFFFF), which arrives as -1
            // in the Int32 result and stays -1 when widened to long.
            _Length = GetFileSize(_hFile, ref sizeHigh);
            if (_Length == (-1))
                throw new PrvWinAPIException(ExceptMessWinAPI.FailedGetFileSize, ExceptCodeWinAPI.FailedGetFileSize);

            // The name and position are stored only after both native calls succeed. Position
            // starts at 0 because a freshly opened handle points at the start of the file.
            _fileName = fileName;
            _Position = 0;
        }

        #endregion

        /// <summary>
        /// A second Close, or Close on a stream that was never opened, returns quietly because the
        /// handle is zero. If CloseHandle fails, the exception leaves the handle and the cached
        /// fields as they were.
        /// </summary>
        public override void Close()
        {
            if (_hFile == IntPtr.Zero)
                return;

            // check FileHandle if the file descriptor is valid
            CheckHandle(_hFile);

            //close the file
            if (!CloseHandle(_hFile))
                throw new PrvWinAPIException(ExceptMessWinAPI.FailedCloseHandle, ExceptCodeWinAPI.FailedCloseHandle);

            // Resetting the handle to zero makes later I/O calls throw IncorrectHandle and makes
            // IsOpen return false.
            _hFile = IntPtr.Zero;
            _fileName = String.Empty;
            _Length = 0L;
            _Position = 0L;
        }

        /// <summary>
        /// CanRead, CanSeek and CanWrite report true whatever access was requested and whether or
        /// not a file is open.
        /// </summary>
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the cached size. It is read at open, raised by writes past the end and set by
        /// SetLength, so resizes made through other handles are not seen.
        /// </summary>
        public override long Length
        {
            get { return _Length; }
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public override long Position
        {
            // Returns the cached offset without making a native call.
            get 
            {
                return _Position;
            }
            set 
            {
                CheckHandle(_hFile);

                // SetFilePointer fails with INVALID_SET_FILE_POINTER, which arrives as -1. The
                // cache is updated only after success, so a failed move leaves Position unchanged.
                Int32 newPos  = SetFilePointer(_hFile, value, SeekOrigin.Begin);
                if (newPos == (-1))
                    throw new PrvWinAPIException(ExceptMessWinAPI.FailedSetFilePointer, ExceptCodeWinAPI.FailedSetFilePointer);

                _Position = value;
            }
        }

        /// <summary>
        /// FlushFileBuffers pushes data the OS still holds out to the device. The stream keeps no
        /// write buffer of its own, because each Write goes straight to WriteFile.
        /// </summary>
        public override void Flush()
        {
            CheckHandle(_hFile);

            if (!FlushFileBuffers(_hFile))
                throw new PrvWinAPIException(ExceptMessWinAPI.FailedFlushFileBuffers, ExceptCodeWinAPI.FailedFlushFileBuffers);
        }

        /// <summary>
        /// Moves the native pointer first, then recomputes the cached position from the same
        /// origin. For example, with _Position 20 and _Length 100, Seek(-10, Current) returns 10
        /// and Seek(-10, End) returns 90.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            CheckHandle(_hFile);

            Int32 newPos = SetFilePointer(_hFile, offset, origin);
            if (newPos == (-1))
                throw new PrvWinAPIException(ExceptMessWinAPI.FailedSetFilePointer, ExceptCodeWinAPI.FailedSetFilePointer);

            switch (origin)
            {
                case SeekOrigin.Begin:
                    _Position = offset;
                    break;
                case SeekOrigin.Current:
                    _Position += offset;
                    break;
                // End is measured from the cached _Length, so it matches the OS only while no
                // other handle has resized the file.
                case SeekOrigin.End:
                    _Position = _Length + offset;
                    break;
                default:
                    break;
            }

            return _Position;
        }

        /// <summary>
        /// Truncates or extends the file by seeking to value and calling SetEndOfFile, then
        /// restores the previous position clamped to the new end. For example, at position 100,
        /// SetLength(40) leaves a 40-byte file with Position 40, while at position 10 the position
        /// stays 10.
        /// </summary>
        public override void SetLength(long value)
        {
            CheckHandle(_hFile);

            // Save for adjust position (if it points more to beyond than new value)
            long oldPos = _Position;

            //Set position to endPos, which has permit writing
            Seek(value, SeekOrigin.Begin);

            // Set the file end in this position
            if (!SetEndOfFile(_hFile))
                throw new PrvWinAPIException(ExceptMessWinAPI.FailedSetEndOfFile, ExceptCodeWinAPI.FailedSetEndOfFile);

            _Length = value;

            if (oldPos > value)
                oldPos = value;
            Seek(oldPos, SeekOrigin.Begin);
        }

        /// <summary>
        /// A null array returns 0 without touching the file. Otherwise the bytes are read into a
        /// scratch buffer of count bytes and then copied into array starting at offset; a negative
        /// count makes that allocation throw.
        /// </summary>
        public override int Read(byte[] array, int offset, int count)
        {
            if (array == null)
                return 0;

            CheckHandle(_hFile);

            Int32 bytesRead = 0;
            byte[] byteArray = new byte[count];

            // At end of file ReadFile succeeds with bytesRead 0, so a short or zero return, not an
            // exception, signals the end.
            if (!ReadFile(_hFile, byteArray, count, ref bytesRead, IntPtr.Zero))
                throw new PrvWinAPIException(ExceptMessWinAPI.FailedReadFile, ExceptCodeWinAPI.FailedReadFile);

            _Position += bytesRead;

            for (int i = 0; i < bytesRead; i++)
            {
                // The bounds test drops bytes that would land past the end of array instead of
                // throwing. _Position and the return value still count every byte that ReadFile
                // delivered.
                if ((i + offset) < array.Length)
                {
                    array[i + offset] = byteArray[i];
                }
            }

            return bytesRead;
        }

        /// <summary>
        /// Reads up to count bytes and writes them into ms at its current position, so repeated
        /// calls append consecutive chunks. A null ms returns 0 without reading.
        /// </summary>
        public int Read(System.IO.MemoryStream ms, int count)
        {
            if (ms == null)
                return 0;

            CheckHandle(_hFile);

            Int32 bytesRead = 0;
            byte[] byteArray = new byte[count];

            if (!ReadFile(_hFile, byteArray, count, ref bytesRead, IntPtr.Zero))
                throw new PrvWinAPIException(ExceptMessWinAPI.FailedReadFile, ExceptCodeWinAPI.FailedReadFile);

            _Position += bytesRead;
            ms.Write(byteArray, 0, bytesRead);

            return bytesRead;
        }

        /// <summary>
        /// Returns -1 whenever Read yields anything but one byte, which covers end of file because
        /// ReadFile then reports zero bytes.
        /// </summary>
        public override int ReadByte()
        {
            byte[] array = new byte[1];
            if (Read(array, 0, 1) != 1)
                return -1;

            return array[0];
        }

        /// <summary>
        /// Builds a count-byte buffer from array starting at offset. Positions past the end of
        /// array stay zero, yet all count bytes are written. A null array returns without writing.
        /// </summary>
        public override void Write(byte[] array, int offset, int count)
        {
            if (array == null)
                return;

            CheckHandle(_hFile);
            Int32 bytesWrote = 0;
            byte[] byteArray = new byte[count];

            for (int i = 0; i < count; i++)
            {
                if ((offset + i) < array.Length)
                {
                    byteArray[i] = array[offset + i];
                }
            }

            if (!WriteFile(_hFile, byteArray, count, ref bytesWrote, IntPtr.Zero))
                throw new PrvWinAPIException(ExceptMessWinAPI.FailedWriteFile, ExceptCodeWinAPI.FailedWriteFile);

            // WriteFile can succeed yet write fewer bytes than asked, so a short count becomes a
            // DataNotWriten error and _Position is not advanced.
            if (bytesWrote != count)
                throw new PrvWinAPIException(ExceptMessWinAPI.DataNotWriten, ExceptCodeWinAPI.DataNotWriten);

            // Position advances by the bytes written, and the cached length grows only when the
            // write crossed the old end. For example, writing 10 bytes at 45 in a 50-byte file
            // gives Position 55 and Length 55, while writing 3 bytes at 0 leaves Length 50.
            _Position += bytesWrote;              //  adjust the position
            if (_Position > _Length)                //  adjust the length 
                _Length = _Position;            //  if it was increased
        }

        /// <summary>
        /// Rewinds ms and takes its first count bytes, leaving ms positioned after them. If ms
        /// holds fewer than count bytes, the rest of the buffer stays zero and is still written.
        /// </summary>
        public void Write(System.IO.MemoryStream ms, int count)
        {
            if (ms == null)
                return;

            CheckHandle(_hFile);

            Int32 bytesWrote = 0;
            ms.Position = 0;
            byte[] byteArray = new byte[count];
            ms.Read(byteArray, 0, byteArray.Length);

            if (!WriteFile(_hFile, byteArray, byteArray.Length, ref bytesWrote, IntPtr.Zero))
                throw new PrvWinAPIException(ExceptMessWinAPI.FailedWriteFile, ExceptCodeWinAPI.FailedWriteFile);
                    
            if (bytesWrote != byteArray.Length)
                throw new PrvWinAPIException(ExceptMessWinAPI.DataNotWriten, ExceptCodeWinAPI.DataNotWriten);
            
            _Position += bytesWrote;              //  adjust the position
            if (_Position > _Length)                //  adjust the length 
                _Length = _Position;            //  if it was increased
        }

        /// <summary>
        /// Goes through Write, so a failed or short write throws rather than being reported through
        /// a return value.
        /// </summary>
        public override void WriteByte(byte value)
        {
            byte[] array = new byte[1] { value };
            Write(array, 0, 1);
        }

        /// <summary>
        /// Проверка валидности файла
        /// </summary>
        public bool IsOpen
        {
            // Uses the non-throwing check. It tells only whether the handle is neither zero nor
            // InvalidHandle, not whether the OS still considers it open.
            get { return CheckHandle(_hFile, false); }
        }

        #region  P R I V A T E     M E T H O D S

#pragma warning disable 1591
        private bool CheckHandle(IntPtr hPtr)
        {
            return CheckHandle(hPtr, true);
        }
#pragma warning restore 1591

        /// <summary>
        /// Zero covers a stream never opened or already closed, and InvalidHandle covers a failed
        /// CreateFile. With throwException false the caller gets false instead of an
        /// IncorrectHandle exception.
        /// </summary>
        private bool CheckHandle(IntPtr hPtr, bool throwException)
        {
            if (hPtr == IntPtr.Zero || hPtr == (IntPtr)InvalidHandle)
            {
                if( throwException )
                    throw new PrvWinAPIException(ExceptMessWinAPI.IncorrectHandle, ExceptCodeWinAPI.IncorrectHandle);
                return false;
            }

            return true;
        }
        #endregion P R I V A T E     M E T H O D S

        #region  P U B L I C    S T A T I C    M E T H O D S
        /// <summary>
        /// GetFileAttributes signals failure with INVALID_FILE_ATTRIBUTES, which has all bits set
        /// and equals UInt32.MaxValue. Other results are cast straight to FileAttributes because
        /// the Win32 attribute bits use the same values.
        /// </summary>
        public static FileAttributes GetAttributes(string path)
        {
            // Get file attributes
            uint fileAttributes = GetFileAttributes(path);
            if (fileAttributes == UInt32.MaxValue)
                throw new PrvWinAPIException(ExceptMessWinAPI.FailedGetFileAttributes, ExceptCodeWinAPI.FailedGetFileAttributes);

            return (FileAttributes)fileAttributes;
        }

        /// <summary>
        /// A null or empty path is ignored rather than reported, while any failure of
        /// SetFileAttributes throws.
        /// </summary>
        public static void SetAttributes(string path, FileAttributes fileAttributes)
        {
            if (String.IsNullOrEmpty(path))
                return;

            if (!SetFileAttributes(path, (uint)fileAttributes))
                throw new PrvWinAPIException(ExceptMessWinAPI.FailedSetFileAttributes, ExceptCodeWinAPI.FailedSetFileAttributes);
        }

        /// <summary>
        /// Each public static wrapper from here on calls the coredll.dll import on any platform
        /// other than Win32NT and the kernel32.dll import otherwise. It returns the raw native
        /// result without throwing, and SetFilePointer also converts two of its arguments.
        /// </summary>
        public static Int32 CreateFile(
                        string lpFileName,
                        UInt32 dwDesiredAccess,
                        UInt32 dwShareMode,
                        Int32 lpSecurityAttributes,
                        UInt32 dwCreationDisposition,
                        UInt32 dwFlagsAndAttributes,
                        Int32 hTemplateFile)
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
                return CreateFileCE(lpFileName,
                    dwDesiredAccess,
                    dwShareMode,
                    lpSecurityAttributes,
                    dwCreationDisposition,
                    dwFlagsAndAttributes,
                    hTemplateFile);
            else
                return CreateFileWIN(lpFileName,
                    dwDesiredAccess,
                    dwShareMode,
                    lpSecurityAttributes,
                    dwCreationDisposition,
                    dwFlagsAndAttributes,
                    hTemplateFile);
        }
        /// <summary>
        /// SetLastError = true keeps the native error code available to Marshal.GetLastWin32Error,
        /// which PrvWinAPIException reads to describe the failure.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "CreateFile", SetLastError = true)]
        private static extern Int32 CreateFileCE(
                        string lpFileName,
                        UInt32 dwDesiredAccess,
                        UInt32 dwShareMode,
                        Int32 lpSecurityAttributes,
                        UInt32 dwCreationDisposition,
                        UInt32 dwFlagsAndAttributes,
                        Int32 hTemplateFile);

        [DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true)]
        private static extern Int32 CreateFileWIN(
                        string lpFileName,
                        UInt32 dwDesiredAccess,
                        UInt32 dwShareMode,
                        Int32 lpSecurityAttributes,
                        UInt32 dwCreationDisposition,
                        UInt32 dwFlagsAndAttributes,
                        Int32 hTemplateFile);

        public static bool WriteFile(IntPtr hFile,
            byte[] lpBuffer,
            Int32 nNumberOfBytesToWrite,
            ref Int32 lpNumberOfBytesWritten,
            IntPtr lpOverlapped)
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
                return WriteFileCE(hFile, lpBuffer, nNumberOfBytesToWrite, ref lpNumberOfBytesWritten, lpOverlapped);
            else
                return WriteFileWIN(hFile, lpBuffer, nNumberOfBytesToWrite, ref lpNumberOfBytesWritten, lpOverlapped);
        }
        [DllImport("coredll.dll", EntryPoint = "WriteFile", SetLastError = true)]
        private static extern bool WriteFileCE(IntPtr hFile,
            byte[] lpBuffer,
            Int32 nNumberOfBytesToWrite,
            ref Int32 lpNumberOfBytesWritten,
            IntPtr lpOverlapped);

        [DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
        private static extern bool WriteFileWIN(IntPtr hFile,
            byte[] lpBuffer,
            Int32 nNumberOfBytesToWrite,
            ref Int32 lpNumberOfBytesWritten,
            IntPtr lpOverlapped);

        public static bool ReadFile(IntPtr hFile,
            byte[] lpBuffer,
            Int32 nNumberOfBytesToRead,
            ref Int32 lpNumberOfBytesRead,
            IntPtr lpOverlapped)
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
                return ReadFileCE(hFile, lpBuffer, nNumberOfBytesToRead, ref lpNumberOfBytesRead, lpOverlapped);
            else
                return ReadFileWIN(hFile, lpBuffer, nNumberOfBytesToRead, ref lpNumberOfBytesRead, lpOverlapped);
        }

        [DllImport("coredll.dll", EntryPoint = "ReadFile", SetLastError = true)]
        private static extern bool ReadFileCE(IntPtr hFile, 
            byte[] lpBuffer,
            Int32 nNumberOfBytesToRead,
            ref Int32 lpNumberOfBytesRead,
            IntPtr lpOverlapped);

        [DllImport("kernel32.dll", EntryPoint = "ReadFile", SetLastError = true)]
        private static extern bool ReadFileWIN(IntPtr hFile, 
            byte[] lpBuffer,
            Int32 nNumberOfBytesToRead,
            ref Int32 lpNumberOfBytesRead,
            IntPtr lpOverlapped);

        public static bool CloseHandle(IntPtr hObject)
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
                return CloseHandleCE(hObject);
            else
                return CloseHandleWIN(hObject);
        }

        [DllImport("coredll.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandleCE(IntPtr hObject);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandleWIN(IntPtr hObject);

        /// <summary>
        /// The SeekOrigin value is passed as the native move method. This relies on Begin, Current
        /// and End being 0, 1 and 2, like FILE_BEGIN, FILE_CURRENT and FILE_END; no high-order
        /// distance pointer is passed.
        /// </summary>
        public static Int32 SetFilePointer(IntPtr hFile, long lDistanceToMove, SeekOrigin dwMoveMethod)
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
                return SetFilePointerCE(hFile, (int)lDistanceToMove, IntPtr.Zero, (uint)dwMoveMethod);
            else
                return SetFilePointerWIN(hFile, (int)lDistanceToMove, IntPtr.Zero, (uint)dwMoveMethod);
        }

        [DllImport("coredll.dll", EntryPoint = "SetFilePointer", SetLastError = true)]
        private static extern Int32 SetFilePointerCE(IntPtr hFile, Int32 lDistanceToMove, IntPtr lpDistanceToMoveHigh, uint dwMoveMethod);

        [DllImport("kernel32.dll", EntryPoint = "SetFilePointer", SetLastError = true)]
        private static extern Int32 SetFilePointerWIN(IntPtr hFile, Int32 lDistanceToMove, IntPtr lpDistanceToMoveHigh, uint dwMoveMethod);

        public static Int32 GetFileSize(IntPtr hFile, ref Int32 lpFileSizeHigh)
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
                return GetFileSizeCE(hFile, ref lpFileSizeHigh);
            else
                return GetFileSizeWIN(hFile, ref lpFileSizeHigh);
        }

        [DllImport("coredll.dll", EntryPoint = "GetFileSize", SetLastError = true)]
        private static extern Int32 GetFileSizeCE(IntPtr hFile, ref Int32 lpFileSizeHigh);

        [DllImport("kernel32.dll", EntryPoint = "GetFileSize", SetLastError = true)]
        private static extern Int32 GetFileSizeWIN(IntPtr hFile, ref Int32 lpFileSizeHigh);

        public static bool FlushFileBuffers(IntPtr hFile)
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
                return FlushFileBuffersCE(hFile);
            else
                return FlushFileBuffersWIN(hFile);
        }
        [DllImport("coredll.dll", EntryPoint = "FlushFileBuffers", SetLastError = true)]
        private static extern bool FlushFileBuffersCE(IntPtr hFile);

        [DllImport("kernel32.dll", EntryPoint = "FlushFileBuffers", SetLastError = true)]
        private static extern bool FlushFileBuffersWIN(IntPtr hFile);
        
        public static bool SetEndOfFile(IntPtr hFile)
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
                return SetEndOfFileCE(hFile);
            else
                return SetEndOfFileWIN(hFile);
        }
        [DllImport("coredll.dll", EntryPoint = "SetEndOfFile", SetLastError = true)]
        private static extern bool SetEndOfFileCE(IntPtr hFile);

        [DllImport("kernel32.dll", EntryPoint = "SetEndOfFile", SetLastError = true)]
        private static extern bool SetEndOfFileWIN(IntPtr hFile);

        public static UInt32 GetFileAttributes(string lpFileName)
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
                return GetFileAttributesCE(lpFileName);
            else
                return GetFileAttributesWIN(lpFileName);
        }
        [DllImport("coredll.dll", EntryPoint = "GetFileAttributes", SetLastError = true)]
        private static extern UInt32 GetFileAttributesCE(string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "GetFileAttributes", SetLastError = true)]
        private static extern UInt32 GetFileAttributesWIN(string lpFileName);

        public static bool SetFileAttributes(string lpFileName, uint dwFileAttributes)
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
                return SetFileAttributesCE(lpFileName, dwFileAttributes);
            else
                return SetFileAttributesWIN(lpFileName, dwFileAttributes);
        }
        [DllImport("coredll.dll", EntryPoint = "SetFileAttributes", SetLastError = true)]
        private static extern bool SetFileAttributesCE(string lpFileName, uint dwFileAttributes);

        [DllImport("kernel32.dll", EntryPoint = "SetFileAttributes", SetLastError = true)]
        private static extern bool SetFileAttributesWIN(string lpFileName, uint dwFileAttributes);
        #endregion  P U B L I C    S T A T I C    M E T H O D S

        /// <summary>
        /// MAX_PATH, the Win32 limit on path length in characters, including the terminating null.
        /// </summary>
        public const int MaxPath = 260;

        /// <summary>
        /// Win32 error code returned when a file enumeration has no further entries.
        /// </summary>
        internal const int ERROR_NO_MORE_FILES = 18;

        /// <summary>
        /// Некорректное значение дескриптора
        /// </summary>
        public const int InvalidHandle = -1;
    }
}

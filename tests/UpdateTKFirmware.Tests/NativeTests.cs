using System;
using System.IO;
using System.Threading;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Xunit;

namespace UpdateTKFirmware.Tests
{
    /// <summary>
    /// PrvFileStream and API's OS wrappers, which call the controller's library (the stand-in).
    /// </summary>
    public class NativeTests
    {
        [Fact]
        public void PrvFileStream_WritesSeeksReadsAndTruncates()
        {
            string file = Path.GetTempFileName();
            PrvFileStream stream = new PrvFileStream(file, FileModeEx.CreateAlways, FileAccessEx.Read | FileAccessEx.Write, FileShareEx.None);
            stream.Write(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 0, 8);
            Assert.Equal(8, stream.Length);

            byte[] buffer = new byte[2];
            Assert.Equal(2, stream.Seek(2, SeekOrigin.Begin));
            Assert.Equal(2, stream.Read(buffer, 0, 2));
            Assert.Equal(new byte[] { 3, 4 }, buffer);
            Assert.Equal(5, stream.Seek(1, SeekOrigin.Current));
            Assert.Equal(6, stream.ReadByte());
            Assert.Equal(6, stream.Seek(-2, SeekOrigin.End));
            Assert.Equal(7, stream.ReadByte());

            stream.SetLength(4);
            Assert.Equal(4, stream.Position);
            Assert.Equal(-1, stream.ReadByte());
            stream.Close();
            stream.Close();
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(file));

            TMy_Exception e = Assert.ThrowsAny<TMy_Exception>(delegate { stream.Seek(0, SeekOrigin.Begin); });
            Assert.Equal((int)ExceptCodeWinAPI.IncorrectHandle, e.code);
        }

        [Fact]
        public void PrvFileStream_OpeningAMissingFile_ThrowsFileIOError()
        {
            TMy_Exception e = Assert.ThrowsAny<TMy_Exception>(delegate { new PrvFileStream(Path.Combine(Path.GetTempPath(), "missing", "file"), FileAccessEx.Read); });

            Assert.Equal(ExceptionClass.FileIO, e.Exception_class);
            Assert.Equal((int)ExceptCodeWinAPI.FailedCreateFile, e.code);
            Assert.Equal(5001, e.ErrorCode);
            Assert.Equal("Ошибка создания файла: Error 2 (0x2)", e.Message);
        }

        [Fact]
        public void Events_AreSetResetAndPulsed()
        {
            IntPtr handle = API.CreateEvent(IntPtr.Zero, true, false, null);
            Assert.Equal(API.WAIT_TIMEOUT, API.WaitForSingleObject(handle, 0));

            Assert.True(API.SetEvent(handle));
            Assert.Equal(API.WAIT_OBJECT_0, API.WaitForSingleObject(handle, 0));
            Assert.Equal(API.WAIT_OBJECT_0, API.WaitForSingleObject(handle, 0));

            Assert.True(API.ResetEvent(handle));
            Assert.Equal(API.WAIT_TIMEOUT, API.WaitForSingleObject(handle, 0));

            // A pulse releases the thread waiting and leaves the event reset.
            int waited = -1;
            Thread waiter = new Thread(delegate () { waited = API.WaitForSingleObject(handle, 10000); });
            waiter.Start();
            Thread.Sleep(300);
            Assert.True(API.PulseEvent(handle));
            Assert.True(waiter.Join(5000));
            Assert.Equal(API.WAIT_OBJECT_0, waited);
            Assert.Equal(API.WAIT_TIMEOUT, API.WaitForSingleObject(handle, 0));
            Assert.True(API.CloseHandle(handle));
        }

        [Fact]
        public void SystemTime_IsSetAndReadBack()
        {
            DateTime time = new DateTime(2011, 5, 6, 7, 8, 9, 10);
            API.SYSTEMTIME set = new API.SYSTEMTIME();
            set.FromDateTime(time);

            Assert.True(API.SetSystemTime(ref set));
            API.SYSTEMTIME read;
            API.GetSystemTime(out read);

            Assert.InRange(read.ToDateTime().Value, time, time.AddSeconds(2));
            Assert.Equal((ushort)DayOfWeek.Friday, read.DayOfWeek);
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using System.Threading;
using ComponentAce.CompactFramework.Utils;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.Public.SerialPorts;
using Quarerio.Public.TK_16L;
using Quarerio.TK_16L.Common;
using Xunit;

namespace UpdateTKFirmware.Tests
{
    /// <summary>
    /// Stands for the interfaces the controller's kernel hands in; no call is expected.
    /// </summary>
    public class NotCalled : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            throw new NotSupportedException(method.Name);
        }
    }

    public class LibraryTests
    {
        [Fact]
        public void Stopwatch_AddsUpItsRuns()
        {
            Quarerio.Public.Stopwatch stopwatch = new Quarerio.Public.Stopwatch();
            stopwatch.Start();
            Thread.Sleep(50);
            uint running = stopwatch.ElapsedMilliseconds;
            stopwatch.Start();
            Assert.True(stopwatch.ElapsedMilliseconds >= running);

            stopwatch.Stop();
            uint first = stopwatch.ElapsedMilliseconds;
            Thread.Sleep(500);
            Assert.Equal(first, stopwatch.ElapsedMilliseconds);
            stopwatch.Start();
            Thread.Sleep(50);
            stopwatch.Stop();
            uint total = stopwatch.ElapsedMilliseconds;
            Assert.True(total > first && total < first + 500);

            stopwatch.Restart();
            Assert.True(stopwatch.IsRunning);
            Assert.True(stopwatch.ElapsedMilliseconds < total);
            stopwatch.Reset();
            Assert.False(stopwatch.IsRunning);
            Assert.Equal(0u, stopwatch.ElapsedMilliseconds);
        }

        [Fact]
        public void WatchDog_OffCE_SkipsTheKernel_ButRunsItsStopwatch()
        {
            TTK16L_WatchDog watchDog = new TTK16L_WatchDog("test", 30000);
            Assert.False(watchDog.IsActive);

            Assert.False(watchDog.Start());
            Assert.True(watchDog.Stopwatch.IsRunning);
            Thread.Sleep(50);
            uint beforeRefresh = watchDog.Stopwatch.ElapsedMilliseconds;
            Assert.False(watchDog.Refresh());
            Assert.True(watchDog.Stopwatch.IsRunning && watchDog.Stopwatch.ElapsedMilliseconds < beforeRefresh);
            Thread.Sleep(50);
            beforeRefresh = watchDog.Stopwatch.ElapsedMilliseconds;
            watchDog.ToggleWatchDog();
            Assert.True(watchDog.Stopwatch.ElapsedMilliseconds < beforeRefresh);
            Assert.False(watchDog.Stop());
            Assert.False(watchDog.Stopwatch.IsRunning);

            Assert.True(watchDog.Close_Existing_WatchDog());
            Assert.True(watchDog.Close_Existing_WatchDog());
            Assert.Null(TTK16L_WatchDog.Open_Existing_Watch_Dog());
            Assert.False(TTK16L_WatchDog.Register_Main_Application_Start_OK());

            // The stop request is confirmed only once the watchdogs have been stopped.
            Type list = typeof(TTK16L_WatchDog).Assembly.GetType("Quarerio.TK_16L.Common.TTK16L_WatchDog_List");
            object[] request = new object[1];
            Assert.True((bool)list.GetMethod("RequestToStopWatchdogs").Invoke(null, request));
            IntPtr confirmation = (IntPtr)request[0];
            Assert.Equal(API.WAIT_TIMEOUT, API.WaitForSingleObject(confirmation, 0));
            Assert.True((bool)list.GetMethod("Check_For_External_Stop_WatchDogs_Request").Invoke(null, null));
            Assert.Equal(API.WAIT_OBJECT_0, API.WaitForSingleObject(confirmation, 0));
            Assert.True(API.CloseHandle(confirmation));
        }

        [Fact]
        public void Module_KeepsWhatInitGives_AndCloseDropsTheKernelOnly()
        {
            ITK16_L_Kernel_Serial_Ports_Functions kernel = DispatchProxy.Create<ITK16_L_Kernel_Serial_Ports_Functions, NotCalled>();
            ITK16_L_KDSM_Server_Protocol_Callback callback = DispatchProxy.Create<ITK16_L_KDSM_Server_Protocol_Callback, NotCalled>();
            TK16_L_Kernel_Device_Support_Module module = new TK16_L_Kernel_Device_Support_Module();
            ITK16_L_KDSM_Server_Protocol_Support network;

            module.Init(kernel, out network, callback, "init", "archive", null);
            Assert.Null(network);
            Assert.Same(kernel, module._kernelInterface);

            module.Close();
            Assert.Null(module._kernelInterface);
            Assert.Same(callback, module._serverCallback);
            Assert.Equal("init", module._initializationDataDirectory);
            Assert.Equal("archive", module._archiveDataDirectory);
        }

        [Fact]
        public void Exceptions_CombineClassAndCode_AndShowTheInnerException()
        {
            ESerial_PortException port = new ESerial_PortException("port", (int)ESerial_PortException.ErrorCodes.CantOpen, new IOException("inner text"));
            Assert.Equal(1010, port.ErrorCode);
            Assert.Contains("Inner exception: System.IO.IOException: inner text", port.ToString());

            TK16L_Kernel_Module_Exception module = new TK16L_Kernel_Module_Exception("module", ExceptionClass.Kernel, 7, null);
            Assert.Equal(11007, module.ErrorCode);
            Assert.DoesNotContain("Inner exception", module.ToString());

            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                PrvDiagnose.WriteWarning("w");
                PrvDiagnose.WriteError("e");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal("WARNING: w" + Environment.NewLine + "ERROR: e" + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void StringCollection_RemovesOnlyTheFirstEqualString()
        {
            StringCollection strings = new StringCollection();
            Assert.Equal(0, strings.Add("a"));
            strings.AddRange(new string[] { "b", "a", "c" });
            strings[3] = "d";

            strings.Remove("a");
            strings.Remove("z");

            Assert.Equal(3, strings.Count);
            Assert.Equal("b", strings[0]);
            Assert.Equal("a", strings[1]);
            Assert.Equal("d", strings[2]);
        }
    }
}

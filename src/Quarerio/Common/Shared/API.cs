/*
 * Gives the rest of the program one static entry point per native call, and each picks at call
 * time between a desktop import (kernel32, user32, ws2_32) and a Windows CE import (coredll, ws2,
 * gpio) based on Environment.OSVersion.Platform. Socket errors, change notification, beep,
 * SendMessage and the gpio routines test for WinCE. The time, time zone, event, handle, wait,
 * process and kernel IO control wrappers test for anything other than Win32NT, so any other
 * platform ID takes the desktop path in the first group and the CE path in the second.
 */
using System;
using System.Runtime.InteropServices;

namespace Quarerio.Common.Shared
{
    public static class API
    {
        /// <summary>
        /// Together with SYS_HANDLE_BASE this forms the value 66 (2 + 64), which ExitProcess passes
        /// to TerminateProcess on the CE path instead of opening a process handle.
        /// </summary>
        private const int SH_CURPROC = 2;                   // pseudo handle to current process
        private const int SYS_HANDLE_BASE = 64;             // base for system handles

        // IO pin designation constants

        public const int STATUS_LED0 = 83;
        public const int STATUS_LED1 = 105;
        public const int TS0 = 101;
        public const int TS1 = 94;
        public const int TU0 = 74;
        public const int TU1 = 87;
        public const int BACKLIGHT = 13;

        //IO direction constants

        public const int IODIR_INPUT = 0;
        public const int IODIR_OUTPUT = 1;

        // IO alternate function constants

        public const int IOALTFN_NONE = 0;

        // IO pin state constants

        public const int IOSTATE_LOW = 0;
        public const int IOSTATE_HIGH = 1;

        /// <summary>
        /// Every gpio wrapper also returns this when the platform is not WinCE, without calling
        /// gpio.dll, so callers see the same failure value either way.
        /// </summary>
        public const int IO_INVALID_PARAMETER = -1;

        /// <summary>
        /// Compare the IntPtr from FindFirstChangeNotification against this value, as (IntPtr)(-1);
        /// Win32 reports failure from that call this way, not with IntPtr.Zero.
        /// </summary>
        public const int INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// Intended as the dwDesiredAccess argument of OpenEvent, so the opened handle can be
        /// waited on, set and reset.
        /// </summary>
        public const int EVENT_ALL_ACCESS = 0x1F0003;
                
        /// <summary>
        /// Results of WaitForSingleObject: 0 means the object was signalled, 258 means the timeout
        /// elapsed, and 128 means an abandoned mutex.
        /// </summary>
        public const int WAIT_ABANDONED = 128;
        public const int WAIT_OBJECT_0 = 0;
        public const int WAIT_TIMEOUT = 258;

        /// <summary>
        /// GetTimeZoneInformation returns this value on failure; any other return means
        /// timeZoneInfo was filled.
        /// </summary>
        public const uint TIME_ZONE_ID_INVALID = 0xFFFFFFFF;

        /// <summary>
        /// The values are cast to uint before they reach MessageBeep, so SimpleBeep (-1) arrives as
        /// 0xFFFFFFFF.
        /// </summary>
        public enum BeepType : int
        {
            SimpleBeep = -1,
            OK = 0,
            Question = 0x00000020,
            Exclamation = 0x00000030,
            Asterisk = 0x00000040,
        }

        /// <summary>
        /// Flags are combined with |, for example FILE_NAME | LAST_WRITE gives 0x11, and each
        /// import marshals the result as a 4-byte unsigned value.
        /// </summary>
        [Flags]
        public  enum Filter : int
        {
            FILE_NOTIFY_CHANGE_FILE_NAME    = 0x00000001,
            FILE_NOTIFY_CHANGE_DIR_NAME     = 0x00000002,
            FILE_NOTIFY_CHANGE_SIZE         = 0x00000008,
            FILE_NOTIFY_CHANGE_LAST_WRITE   = 0x00000010,
        }

        /// <summary>
        /// Each native function is declared once per DLL under the same entry point. P/Invoke
        /// resolves a DLL only when the method is first called, so the import for the other
        /// platform is never loaded as long as only the matching wrapper branch runs.
        /// </summary>
        [DllImport("ws2_32.dll", EntryPoint = "WSAGetLastError", SetLastError = true)]
        private static extern int WSAGetLastErrorWIN();

        [DllImport("ws2.dll", EntryPoint = "WSAGetLastError", SetLastError = true)]
        private static extern int WSAGetLastErrorCE();

        [DllImport("kernel32.dll", EntryPoint = "FindFirstChangeNotification", 
                   SetLastError = true)]
        private static extern IntPtr FindFirstChangeNotificationWIN(
                                        string lpPathName,
                                        bool bWatchSubtree,
                                        [In, MarshalAs(UnmanagedType.U4)] Filter  enFilter);

        [DllImport("coredll.dll", EntryPoint = "FindFirstChangeNotification", 
                   SetLastError = true)]
        private static extern IntPtr FindFirstChangeNotificationCE(
                                        string lpPathName,
                                        bool bWatchSubtree,
                                        [In, MarshalAs(UnmanagedType.U4)] Filter  enFilter);

        [DllImport("kernel32.dll", EntryPoint = "FindNextChangeNotification", 
                   SetLastError = true)]
        private static extern bool FindNextChangeNotificationWIN(
                                        IntPtr hChangeHandle);

        [DllImport("coredll.dll", EntryPoint = "FindNextChangeNotification", 
                   SetLastError = true)]
        private static extern bool FindNextChangeNotificationCE(
                                        IntPtr hChangeHandle);

        [DllImport("kernel32.dll", EntryPoint = "FindCloseChangeNotification", 
                   SetLastError = true)]
        private static extern bool FindCloseChangeNotificationWIN(
                                        IntPtr hChangeHandle);

        [DllImport("coredll.dll", EntryPoint = "FindCloseChangeNotification", 
                   SetLastError = true)]
        private static extern bool FindCloseChangeNotificationCE(
                                        IntPtr hChangeHandle);


        [DllImport("user32.dll", EntryPoint = "MessageBeep", SetLastError = true)]
        private static extern void MessageBeepWIN(uint BeepType);

        [DllImport("coredll.dll", EntryPoint = "MessageBeep", SetLastError = true)]
        private static extern void MessageBeepCE(uint BeepType);

        [DllImport("user32.dll", EntryPoint = "SendMessage", SetLastError = true)]
        private static extern IntPtr SendMessageWIN(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("coredll.dll", EntryPoint = "SendMessage", SetLastError = true)]
        private static extern IntPtr SendMessageCE(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        // must call SetLocalTime after this call!
        [DllImport("kernel32.dll", EntryPoint = "SetDaylightTime", SetLastError = true)]
        private static extern void SetDaylightTimeWIN(uint dst);

        // must call SetLocalTime after this call!
        [DllImport("coredll.dll", EntryPoint = "SetDaylightTime", SetLastError = true)]
        private static extern void SetDaylightTimeCE(uint dst);


        [DllImport("kernel32.dll", EntryPoint = "GetLocalTime", SetLastError = true)]
        private static extern void GetLocalTimeWIN(out SYSTEMTIME time);

        [DllImport("coredll.dll", EntryPoint = "GetLocalTime", SetLastError = true)]
        private static extern void GetLocalTimeCE(out SYSTEMTIME time);

        [DllImport("kernel32.dll", EntryPoint = "SetLocalTime", SetLastError = true)]
        private static extern bool SetLocalTimeWIN(ref SYSTEMTIME time);

        [DllImport("coredll.dll", EntryPoint = "SetLocalTime", SetLastError = true)]
        private static extern bool SetLocalTimeCE(ref SYSTEMTIME time);

        [DllImport("kernel32.dll", EntryPoint = "GetSystemTime", SetLastError = true)]
        private static extern void GetSystemTimeWIN(out SYSTEMTIME time);

        [DllImport("coredll.dll", EntryPoint = "GetSystemTime", SetLastError = true)]
        private static extern void GetSystemTimeCE(out SYSTEMTIME time);

        [DllImport("kernel32.dll", EntryPoint = "SetSystemTime", SetLastError = true)]
        private static extern bool SetSystemTimeWIN(ref SYSTEMTIME time);

        [DllImport("coredll.dll", EntryPoint = "SetSystemTime", SetLastError = true)]
        private static extern bool SetSystemTimeCE(ref SYSTEMTIME time);


        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TIME_ZONE_INFORMATION
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 Bias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string StandardName;
            public SYSTEMTIME StandardDate;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 StandardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DaylightName;
            public SYSTEMTIME DaylightDate;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 DaylightBias;
        };

        [DllImport("kernel32.dll", EntryPoint = "GetTimeZoneInformation", SetLastError = true)]
        private static extern UInt32 GetTimeZoneInformationWIN(out TIME_ZONE_INFORMATION timeZoneInfo);

        [DllImport("coredll.dll", EntryPoint = "GetTimeZoneInformation", SetLastError = true)]
        private static extern UInt32 GetTimeZoneInformationCE(out TIME_ZONE_INFORMATION timeZoneInfo);

        [DllImport("kernel32.dll", EntryPoint = "SetTimeZoneInformation", SetLastError = true)]
        private static extern bool SetTimeZoneInformationWIN([In] ref TIME_ZONE_INFORMATION timeZoneInfo);

        [DllImport("coredll.dll", EntryPoint = "SetTimeZoneInformation", SetLastError = true)]
        private static extern bool SetTimeZoneInformationCE([In] ref TIME_ZONE_INFORMATION timeZoneInfo);

        [DllImport("kernel32.dll", EntryPoint = "CreateEvent", SetLastError = true)]
        private static extern IntPtr CreateEventWIN(
                                        IntPtr lpEventAttributes,
                                        bool bManualReset,  //false send signal to a single waiting thread 
                                                            //true send signal to any number of waiting threads
                                        bool bInitialState,
                                        string lpName);

        [DllImport("coredll.dll", EntryPoint = "CreateEvent", SetLastError = true)]
        private static extern IntPtr CreateEventCE(
                                        IntPtr lpEventAttributes,
                                        bool bManualReset,
                                        bool bIntialState,
                                        string lpName);

        [DllImport("kernel32.dll", EntryPoint = "OpenEvent", SetLastError = true)]
        private static extern IntPtr OpenEventWIN(
                                        uint dwDesiredAccess,
                                        bool bInheritHandle,
                                        string lpName);

        [DllImport("coredll.dll", EntryPoint = "OpenEvent", SetLastError = true)]
        private static extern IntPtr OpenEventCE(
                                        uint dwDesiredAccess,
                                        bool bInheritHandle,
                                        string lpName);

        [DllImport("kernel32.dll", EntryPoint = "SetEvent", SetLastError = true)]
        private static extern bool SetEventWIN(IntPtr hEvent);

        /// <summary>
        /// CE exposes set, reset and pulse through this single export, selected by a function code.
        /// SetEvent passes 3, ResetEvent passes 2 and PulseEvent passes 1.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "EventModify", SetLastError = true)]
        private static extern bool EventModifyCE(IntPtr hEvent, int func);

        [DllImport("kernel32.dll", EntryPoint = "ResetEvent", SetLastError = true)]
        private static extern bool ResetEventWIN(IntPtr hEvent);

        [DllImport("kernel32.dll", EntryPoint = "PulseEvent", SetLastError = true)]
        private static extern bool PulseEventWIN(IntPtr hEvent);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandleWIN(IntPtr hObject);

        [DllImport("coredll.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandleCE(IntPtr hObject);

        [DllImport("kernel32.dll", EntryPoint = "WaitForSingleObject", SetLastError = true)]
        private static extern Int32 WaitForSingleObjectWIN(IntPtr handle, Int32 milliseconds);

        [DllImport("coredll.dll", EntryPoint = "WaitForSingleObject", SetLastError = true)]
        private static extern Int32 WaitForSingleObjectCE(IntPtr handle, Int32 milliseconds);

        /// <summary>
        /// Only a CE import exists, and it has no SetLastError. The input buffer is a single UInt32
        /// passed by reference.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "KernelIoControl")]
        static extern Boolean KernelIoControlCE(Int32 dwIoControlCode,
            ref UInt32 lpInBuf,
            Int32 nInBufSize,
            out IntPtr lpOutBuf,
            Int32 nOutBufSize,
            ref Int32 lpBytesReturned);


        /// <summary>
        /// The process imports are public, unlike the others, so callers can reach a specific
        /// platform's import directly and skip the platform test.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "OpenProcess", SetLastError = true)]
        /* Opens a process and returns a HANDLE to it */
        public static extern IntPtr OpenProcessWIN(uint access, bool inherit, uint idProcess);

        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "OpenProcess", SetLastError = true)]
        /* Opens a process and returns a HANDLE to it */
        public static extern IntPtr OpenProcessCE (uint access, bool inherit, uint idProcess);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "TerminateProcess", SetLastError = true)]
        /* Terminates a process.  HANDLE must be a process handle and exit code
         * is process dependent */
        public static extern bool TerminateProcessWIN (IntPtr hProcess, int exitCode);

        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "TerminateProcess", SetLastError = true)]
        /* Terminates a process.  HANDLE must be a process handle and exit code
         * is process dependent */
        public static extern bool TerminateProcessCE (IntPtr hProcess, int exitCode);

        /// <summary>
        /// Only a desktop import exists; on CE, ExitProcess goes through TerminateProcess instead.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "ExitProcess", SetLastError = true)]
        public static extern void ExitProcessWIN(int uExitCode);


        // Routines to talk to gpio.dll for platform dependent IO

        [DllImport("gpio.dll", EntryPoint = "IOSetAlternateFunction")]
        private static extern int IOSetAlternateFunctionCE(int pin, int af);

        [DllImport("gpio.dll", EntryPoint = "IOSetPinDirection")]
        private static extern int IOSetPinDirectionCE(int pin, int direction);

        [DllImport("gpio.dll", EntryPoint = "IOSetPinState")]
        private static extern int IOSetPinStateCE(int pin, int state);

        [DllImport("gpio.dll", EntryPoint = "IOGetPinState")]
        private static extern int IOGetPinStateCE(int pin);


        // Used for peripheral IO on PIOB

        public static int IOCTL_HAL_PIOB_CFGOUTPUT
        {
            // Worked value: 0x101 << 16 gives 0x01010000, and 95 << 2 gives 0x17C, so this is
            // 0x0101017C. It is recomputed on every read.
            get { return (CTL_CODE(FILE_DEVICE_HAL, 95, METHOD_BUFFERED, FILE_ANY_ACCESS)); }
        }

        // Used for peripheral IO on PIOB

        public static int IOCTL_HAL_SET_PIOB
        {
            // Evaluates to 0x01010164 (function 89 << 2 = 0x164).
            get { return (CTL_CODE(FILE_DEVICE_HAL, 89, METHOD_BUFFERED, FILE_ANY_ACCESS)); }
        }

        // Used for peripheral IO on PIOB

        public static int IOCTL_HAL_CLEAR_PIOB
        {
            // Evaluates to 0x0101016C (function 91 << 2 = 0x16C).
            get { return (CTL_CODE(FILE_DEVICE_HAL, 91, METHOD_BUFFERED, FILE_ANY_ACCESS)); }
        }

        // Peripheral IO masks on PIOB

        public const uint AT91C_PIO_PB7 = 0x00000080;


        // Misc helper stuff needed for peripheral IO on PIOB

        const int FILE_DEVICE_HAL = 0x00000101;
        const int METHOD_BUFFERED = 0;
        const int FILE_ANY_ACCESS = 0;

        /// <summary>
        /// Packs the Windows I/O control layout: device type from bit 16 up, access in bits 14–15,
        /// function in bits 2–13, method in bits 0–1. Fields are not masked, so each one must fit
        /// its width or it will spill into its neighbour.
        /// </summary>
        static int CTL_CODE(int DeviceType, int Func, int Method, int Access)
        {
            return (DeviceType << 16) | (Access << 14) | (Func << 2) | Method;
        }



        /// <summary>
        /// Reads the thread's last socket error, so call it straight after the failing socket call,
        /// before any other call can overwrite it.
        /// </summary>
        public static int WSAGetLastError()
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                return WSAGetLastErrorCE();
            } else {
                return WSAGetLastErrorWIN();
            }
        }
        
        /// <summary>
        /// Order of use: wait on the returned handle with WaitForSingleObject, call
        /// FindNextChangeNotification to re-arm it after each signal, and release it with
        /// FindCloseChangeNotification.
        /// </summary>
        public static IntPtr FindFirstChangeNotification(string pathDir, 
                                                bool watchSubtree,
                                                Filter filter)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                return FindFirstChangeNotificationCE(pathDir, watchSubtree, filter);
            } else {
                return FindFirstChangeNotificationWIN(pathDir, watchSubtree, filter);
            }
        }

        public static bool FindNextChangeNotification(IntPtr handle)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                return FindNextChangeNotificationCE(handle);
            } else {
                return FindNextChangeNotificationWIN(handle);
            }
        }

        public static bool FindCloseChangeNotification(IntPtr handle)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                return FindCloseChangeNotificationCE(handle);
            } else {
                return FindCloseChangeNotificationWIN(handle);
            }
        }

        /// <summary>
        /// The enum is cast to uint; for example, Exclamation arrives as 0x30.
        /// </summary>
        public static void MessageBeep(BeepType beepType)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                MessageBeepCE((uint)beepType);
            } else {
                MessageBeepWIN((uint)beepType);
            }
        }

        /// <summary>
        /// The native result of the message is discarded, so this suits only messages whose reply
        /// is not needed.
        /// </summary>
        public static void SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                SendMessageCE(hWnd, Msg, wParam, lParam);
            } else {
                SendMessageWIN(hWnd, Msg, wParam, lParam);
            }
        }

        /// <summary>
        /// Does not call SetLocalTime itself; that follow-up is left to the caller.
        /// </summary>
        public static void SetDaylightTime(uint dst)
        { 
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                SetDaylightTimeCE(dst);
            } else {
                SetDaylightTimeWIN(dst);
            }
        }
                
        /// <summary>
        /// Local time reflects the current time zone and daylight setting; GetSystemTime returns
        /// the same instant in UTC.
        /// </summary>
        public static void GetLocalTime(out SYSTEMTIME time)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                GetLocalTimeCE(out time);
            } else {
                GetLocalTimeWIN(out time);
            }
        }

        public static bool SetLocalTime(ref SYSTEMTIME time)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return SetLocalTimeCE(ref time);
            } else {
                return SetLocalTimeWIN(ref time);
            }
        }

        public static void GetSystemTime(out SYSTEMTIME time)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                GetSystemTimeCE(out time);
            } else {
                GetSystemTimeWIN(out time);
            }
        }

        /// <summary>
        /// Expects UTC fields; SetLocalTime takes the local equivalent. Both return false when the
        /// native call fails.
        /// </summary>
        public static bool SetSystemTime(ref SYSTEMTIME time)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return SetSystemTimeCE(ref time);
            } else {
                return SetSystemTimeWIN(ref time);
            }
        }

        /// <summary>
        /// Returns the native time zone ID, or TIME_ZONE_ID_INVALID on failure. Always check it
        /// before trusting timeZoneInfo.
        /// </summary>
        public static uint GetTimeZoneInformation(out TIME_ZONE_INFORMATION timeZoneInfo)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return GetTimeZoneInformationCE(out timeZoneInfo);
            } else {
                return GetTimeZoneInformationWIN(out timeZoneInfo);
            }
        }

        /// <summary>
        /// The struct is passed by reference for marshalling only; the native call reads it and
        /// does not change it.
        /// </summary>
        public static bool SetTimeZoneInformation(ref TIME_ZONE_INFORMATION timeZoneInfo)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return SetTimeZoneInformationCE(ref timeZoneInfo);
            } else {
                return SetTimeZoneInformationWIN(ref timeZoneInfo);
            }
        }

        /// <summary>
        /// Pass null for lpName to get an unnamed event; a named event can later be reached through
        /// OpenEvent. The handle must eventually be released with CloseHandle.
        /// </summary>
        public static IntPtr CreateEvent(
            IntPtr lpEventAttributes,
            bool bManualReset, //false send signal to a single waiting thread 
                               //true send signal to any number of waiting threads
            bool bInitialState,
            string lpName)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return CreateEventCE(lpEventAttributes, bManualReset, bInitialState, lpName);
            } else {
                return CreateEventWIN(lpEventAttributes, bManualReset, bInitialState, lpName);
            }
        }

        public static IntPtr OpenEvent(uint dwDesiredAccess,
            bool bInheritHandle,
            string lpName)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return OpenEventCE(dwDesiredAccess, bInheritHandle, lpName);
            } else {
                return OpenEventWIN(dwDesiredAccess, bInheritHandle, lpName);
            }
        }

        public static bool SetEvent(IntPtr hEvent)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return EventModifyCE(hEvent, 3); // EVENT_SET
            } else {
                return SetEventWIN(hEvent);
            }
        }

        public static bool ResetEvent(IntPtr hEvent)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return EventModifyCE(hEvent, 2); // EVENT_RESET
            } else {
                return ResetEventWIN(hEvent);
            }
        }

        /// <summary>
        /// Releases waiting threads (one for an auto-reset event, all for a manual-reset event) and
        /// leaves the event non-signalled.
        /// </summary>
        public static bool PulseEvent(IntPtr hEvent)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return EventModifyCE(hEvent, 1); // EVENT_PULSE
            } else {
                return PulseEventWIN(hEvent);
            }
        }

        /// <summary>
        /// Closes event and process handles from this class; change-notification handles use
        /// FindCloseChangeNotification instead.
        /// </summary>
        public static bool CloseHandle(IntPtr hObject)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return CloseHandleCE(hObject);
            } else {
                return CloseHandleWIN(hObject);
            }
        }

        /// <summary>
        /// Compare the result with WAIT_OBJECT_0, WAIT_TIMEOUT and WAIT_ABANDONED. Passing -1 as
        /// milliseconds is INFINITE and waits without a timeout.
        /// </summary>
        public static Int32 WaitForSingleObject(IntPtr handle, Int32 milliseconds)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return WaitForSingleObjectCE(handle, milliseconds);
            } else {
                return WaitForSingleObjectWIN(handle, milliseconds);
            }
        }

        /// <summary>
        /// Sends a single 4-byte value to the kernel with no output buffer, and the returned byte
        /// count is discarded. On Win32NT it returns false without calling anything.
        /// </summary>
        public static bool KernelIoControl(Int32 dwIoControlCode,
            ref UInt32 lpInBuf)
        {
            IntPtr lpOutBuf = IntPtr.Zero;
            Int32 nOutBufSize = 0;
            Int32 lpBytesReturned = 0;
            // The input size is the size of the UInt32 passed in lpInBuf.
            Int32 nInBufSize = 4;

            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return KernelIoControlCE(dwIoControlCode, ref lpInBuf,
                                             nInBufSize, out lpOutBuf, nOutBufSize,
                                             ref lpBytesReturned);
            } else {
                return false;
            }
        }
        
        public static IntPtr OpenProcess(uint access, bool inherit,
                                            uint idProcess)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return OpenProcessCE(access, inherit, idProcess);
            } else {
                return OpenProcessWIN(access, inherit, idProcess);
            }
        }

        public static bool TerminateProcess(IntPtr hProcess, int exitCode)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return TerminateProcessCE(hProcess, exitCode);
            } else {
                return TerminateProcessWIN(hProcess, exitCode);
            }
        }

        /// <summary>
        /// On the non-NT path this routes through the TerminateProcess wrapper using handle value
        /// 66, and that wrapper tests the platform again before choosing its CE import.
        /// </summary>
        public static void ExitProcess(int exitCode)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                TerminateProcess((IntPtr)(SH_CURPROC + SYS_HANDLE_BASE), exitCode);
            } else {
                ExitProcessWIN(exitCode);
            }
        }

        // Platform independent gpio routines

        public static int IOSetAlternateFunction(int pin, int af)
        {
            // The gpio wrappers return the gpio.dll result unchanged on WinCE. Elsewhere they
            // return IO_INVALID_PARAMETER, so callers can tell "no GPIO here" apart from success.
            if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                return IOSetAlternateFunctionCE(pin, af);
            } else {
                return IO_INVALID_PARAMETER;
            }
        }

        public static int IOSetPinDirection(int pin, int direction)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                return IOSetPinDirectionCE(pin, direction);
            } else {
                return IO_INVALID_PARAMETER;
            }
        }

        public static int IOSetPinState(int pin, int state)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                return IOSetPinStateCE(pin, state);
            } else {
                return IO_INVALID_PARAMETER;
            }
        }
        
        public static int IOGetPinState(int pin)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                return IOGetPinStateCE(pin);
            } else {
                return IO_INVALID_PARAMETER;
            }
        }

        /// <summary>
        /// Eight ushort fields in native order, 16 bytes in all, so the struct can be passed
        /// directly to the time imports by out or ref.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            public ushort Year;
            public ushort Month;
            public ushort DayOfWeek;
            public ushort Day;
            public ushort Hour;
            public ushort Minute;
            public ushort Second;
            public ushort MilliSecond;

            /// <summary>
            /// DateTime.Kind is ignored, so pass a local time before SetLocalTime and a UTC time
            /// before SetSystemTime. DayOfWeek maps directly, because both use 0 for Sunday.
            /// </summary>
            public void FromDateTime(DateTime time)
            {
                Year = (ushort)time.Year;
                Month = (ushort)time.Month;
                DayOfWeek = (ushort)time.DayOfWeek;
                Day = (ushort)time.Day;
                Hour = (ushort)time.Hour;
                Minute = (ushort)time.Minute;
                Second = (ushort)time.Second;
                MilliSecond = (ushort)time.Millisecond;
            }

            /// <summary>
            /// Returns null instead of throwing when the fields do not form a valid date; for
            /// example, Month 13 or Day 30 with Month 2 gives null. DayOfWeek is not read.
            /// </summary>
            public DateTime? ToDateTime()
            {
                DateTime? time = null;
                try { time = new DateTime(Year, Month, Day, Hour, Minute, Second, MilliSecond); }
                catch { time = null; }
                return time;
            }
        }

    }
}

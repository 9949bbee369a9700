////////////////////////////////////////////////////////////////////

using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace Quarerio.TK_16L.Common
{
   /// <summary>
   /// Wraps one Windows CE kernel watchdog handle, created in the constructor or opened by name,
   /// and drives it through start, refresh, stop and close calls. Start, Refresh and Stop also keep
   /// a per-instance stopwatch and register the instance in TTK16L_WatchDog_List, which is used
   /// only from Start and Stop. Every native call goes through a wrapper that checks the platform
   /// first, so on other systems the handle stays zero and the operations report failure.
   /// </summary>
   public class TTK16L_WatchDog : IDisposable , Public.TK_16L.ITK16_L_WatchDog
      {
      public const string WatchdogNameDefault = "TELESCOPE_TK16L_WATCHDOG";
      /// <summary>
      /// Refresh period in milliseconds, 60000 ms being one minute, used by the single-argument
      /// constructor.
      /// </summary>
      public const uint  RefreshPeriodDefault = 60000;
      /// <summary>
      /// The numeric values are cast to uint and passed unchanged as dwDfltAction when the watchdog
      /// is created.
      /// </summary>
      public enum enum_Watch_Dog_Default_Actions
        {
        WDOG_NO_DFLT_ACTION = 0,
        WDOG_KILL_PROCESS   = 1,
        WDOG_RESET_DEVICE   = 2
        }
      /// <summary>
      /// Field order is the marshalled layout, since C# structs default to sequential layout: a
      /// pointer to the wide-character name followed by five uints.
      /// </summary>
      private struct _WDAPIStruct
        {
        [MarshalAs (UnmanagedType.LPWStr)]
        public string watchdog;
        public uint dwPeriod;
        public uint dwWait;
        public uint dwDfltAction;
        public uint dwParam;
        public uint dwFlags;
        }
      /// <summary>
      /// Same layout as _WDAPIStruct, but the first slot carries an existing watchdog handle
      /// instead of a name pointer; the start, stop and refresh helpers send this one.
      /// </summary>
      private struct _WDAPIHandleStruct
        {
        public IntPtr watchdog;
        public uint dwPeriod;
        public uint dwWait;
        public uint dwDfltAction;
        public uint dwParam;
        public uint dwFlags;
        }

      #region Imports
      /// <summary>
      /// Two overloads of the same entry point differ only in which struct is passed by reference,
      /// so one native function serves both the by-name and the by-handle requests.
      /// </summary>
      [DllImport("coredll.dll", SetLastError = true, EntryPoint = "KernelLibIoControl")]
      private static extern IntPtr
         KernelLibIoControlCE(  IntPtr hLib
                              , uint   dwIoControlCode
                              , ref _WDAPIStruct wdas
                              , uint   nInBufSize
                              , byte[] lpOutBuf
                              , uint   nOutBufSize
                              , ref uint   lpBytesReturned );

      [DllImport ("coredll.dll", EntryPoint="KernelLibIoControl", SetLastError = true)]
      private static extern IntPtr
         KernelLibIoControlCE(  IntPtr hLib
                              , uint   dwIoControlCode
                              , ref _WDAPIHandleStruct wdas
                              , uint   nInBufSize
                              , byte[] lpOutBuf
                              , uint   nOutBufSize
                              , ref uint nBytesReturned );

      /// <summary>
      /// Used only by Change_LED_State, with no input buffer and zero-sized output.
      /// </summary>
      [DllImport("Coredll.dll",EntryPoint="KernelIoControl")]
      private static extern int  
         KernelIoControlCE(  int dwIoControlCode //-- info of the control code to be performed
                           , IntPtr lpInBuf
                           , int  nInBufSize
                           , out IntPtr lpOutBuf //--pointer to buffer to receive output
                           , int  nOutBufSize
                           , ref int  lpBytesReturned );//size of data returned to buffer

      [DllImport ("coredll.dll", SetLastError = true, EntryPoint = "CloseHandle")]
      private static extern bool
         CloseHandleCE (IntPtr hObject);

      [DllImport ("coredll.dll", SetLastError = true, EntryPoint = "WaitForSingleObject")]
      static extern Int32
         WaitForSingleObjectCE(  IntPtr handle
                               , uint dwMilliseconds);
      #endregion

      #region Defines
      /// <summary>
      /// Inputs to CTL_CODE when it builds the two HAL control codes.
      /// </summary>
      const int FILE_DEVICE_HAL = 0x00000101;
      const int METHOD_BUFFERED = 0;
      const int FILE_ANY_ACCESS = 0x00000000;
      const int KMOD_CORE       = 1;
      /// <summary>
      /// IOCTL_KLIB_WDOGAPI selects the watchdog API of kernel library KMOD_CORE; the WDAPI_*
      /// values pick the operation and are sent in the nOutBufSize argument, not as a buffer size.
      /// </summary>
      const int IOCTL_KLIB_WDOGAPI = 19;
      const int WDAPI_CREATE    = 0;
      const int WDAPI_OPEN      = 1;
      const int WDAPI_START     = 2;
      const int WDAPI_STOP      = 3;
      const int WDAPI_REFRESH   = 4;

      const int WAIT_OBJECT_0   = 0;
      const int WAIT_TIMEOUT    = 258;//0x00000102,
      /// <summary>
      /// Passed as the wait timeout when Wait_For_Existing_WatchDog is called with Infinite set.
      /// </summary>
      const uint INFINITE       = 0xFFFFFFFF;
      #endregion

      /// <summary>
      /// Zero means no watchdog is held: creation failed, the platform is not Windows CE, or the
      /// handle was closed. IsActive tests only this.
      /// </summary>
      internal IntPtr handle_Watchdog = IntPtr.Zero;
      private uint    _watchdogRefreshPeriod;
      private string  _watchdogName = string.Empty;

      /// <summary>
      /// Minimum gap in milliseconds that SleepWatchdog enforces between starts.
      /// </summary>
      const  int              _sleepPeriod = 1000;
      /// <summary>
      /// Static, so one clock is shared by all instances; it starts running when the type is
      /// initialised.
      /// </summary>
      static Public.Stopwatch _sleep       = Public.Stopwatch.StartNew ();

      /// <summary>
      /// Measures time since Start or the last Refresh. Start, Refresh and Stop lock on this object
      /// before touching it.
      /// </summary>
      Public.Stopwatch        _stopwatch = new Public.Stopwatch ();

      /////////////////////////////////////////////////////////////////////
      //Methods
      /////////////////////////////////////////////////////////////////////

      public Public.Stopwatch Stopwatch
         { get {return _stopwatch;} }
      
      /// <summary>
      /// Creates the kernel watchdog at once. If that fails, the handle stays zero while the name
      /// and period are still stored.
      /// </summary>
      public TTK16L_WatchDog(   string WatchDog_Name
                              , uint Refresh_Period
                              , uint Default_Action_TimeOut
                              , enum_Watch_Dog_Default_Actions Default_Action
                              , uint Reboot_Argument)
        {
        _watchdogName          = WatchDog_Name;
        _watchdogRefreshPeriod = Refresh_Period;

        handle_Watchdog = CreateWatchDogTimer (  WatchDog_Name
                                               , Refresh_Period
                                               , Default_Action_TimeOut
                                               , Default_Action
                                               , Reboot_Argument);
        }

      /// <summary>
      /// Uses the 60000 ms default period, zero wait, reset-device default action and zero
      /// parameter.
      /// </summary>
      public TTK16L_WatchDog(string watchdogName) : this
         (  watchdogName, RefreshPeriodDefault, 0
         ,  enum_Watch_Dog_Default_Actions.WDOG_RESET_DEVICE, 0) { }

      public TTK16L_WatchDog(   string   watchdogName
                              , uint     refreshPeriod) : this
         (  watchdogName, refreshPeriod, 0
         ,  enum_Watch_Dog_Default_Actions.WDOG_RESET_DEVICE, 0) { }

      /// <summary>
      /// Used only by Open_Existing_Watch_Dog, so opened instances keep an empty name and a refresh
      /// period of 0.
      /// </summary>
      private TTK16L_WatchDog( ) { }

      public bool IsActive {get {return (handle_Watchdog != IntPtr.Zero);} }
      public string Name {get {return _watchdogName;} }
      public uint RefreshPeriod {get {return _watchdogRefreshPeriod;} }
      /// <summary>
      /// Starts the kernel timer only after the global throttle and the stopwatch start, and after
      /// adding this instance to the shared list. The return value reflects only the kernel start
      /// call.
      /// </summary>
      public bool Start( )
        {
        #region CHECK
        // On Windows CE this may block for up to one second so that starts from all instances are
        // spaced apart.
        SleepWatchdog ();
        lock (_stopwatch)
          _stopwatch.Start ();
        #endregion
        TTK16L_WatchDog_List.Add_WatchDog (this);
        return StartWatchDogTimer (handle_Watchdog);
        }
      /// <summary>
      /// Resets the stopwatch and starts it again before the kernel refresh, so it reads time since
      /// this refresh. A false result means the kernel call returned zero.
      /// </summary>
      public bool Refresh( )
        {
        #region CHECK
        lock (_stopwatch)
          {
          _stopwatch.Reset ();
          _stopwatch.Start ();
          }
        #endregion
        return RefreshWatchDogTimer (handle_Watchdog);
        }
      public bool Stop( )
        {
        #region CHECK
        // Stops the stopwatch, removes the instance from the shared list, then stops the kernel
        // timer. The handle stays open until Close_Existing_WatchDog.
        lock (_stopwatch)
          _stopwatch.Stop ();
        #endregion
        TTK16L_WatchDog_List.Remove_WatchDog (this);
        return StopWatchDogTimer (handle_Watchdog);
        }

      /// <summary>
      /// Enforces at least _sleepPeriod ms between successive calls across all instances. For
      /// example, if the previous call restarted _sleep 300 ms ago, this sleeps 1000 - 300 = 700
      /// ms; after 1500 ms it does not sleep. Holding the lock during the sleep makes concurrent
      /// callers queue behind each other.
      /// </summary>
      private static void SleepWatchdog ()
        {
        #region CHECK
        if (Environment.OSVersion.Platform != PlatformID.WinCE) return;
        #endregion

        uint elapsed;
        lock (_sleep)
          {
          elapsed = _sleep.ElapsedMilliseconds;
          if (elapsed < _sleepPeriod)
            System.Threading.Thread.Sleep (_sleepPeriod - ((int) elapsed));

          // Restarted after any sleep, so the next gap is measured from the moment this start goes
          // ahead.
          _sleep.Restart ();
          }
        }

      /// <summary>
      /// Returns null when the kernel gives no handle for that name, which includes every non-CE
      /// platform. Otherwise it wraps the handle in a bare instance with no name, period or list
      /// entry.
      /// </summary>
      public static TTK16L_WatchDog  Open_Existing_Watch_Dog (string WatchDog_Name)
        {
        IntPtr handle_Existing_WatchDog = OpenWatchDogTimer (WatchDog_Name);

        if (handle_Existing_WatchDog != IntPtr.Zero)
          {
          TTK16L_WatchDog existing_Watch_Dog = new TTK16L_WatchDog ();
          existing_Watch_Dog.handle_Watchdog = handle_Existing_WatchDog;
          return existing_Watch_Dog;
          }

        return null;
        }

      public static TTK16L_WatchDog Open_Existing_Watch_Dog ()
        {
        return Open_Existing_Watch_Dog (WatchdogNameDefault);
        }

      /// <summary>
      /// Returns true when no handle is held. The handle is cleared even if closing fails, so later
      /// calls do nothing and IsActive becomes false.
      /// </summary>
      public bool Close_Existing_WatchDog ()
        {
        bool b = true;
        if (handle_Watchdog != IntPtr.Zero) b = CloseWatchDogTimer (handle_Watchdog);
        handle_Watchdog = IntPtr.Zero;
        return b;
        }

      public void Dispose ()
        {
        Close_Existing_WatchDog ();
        }

      /// <summary>
      /// True only when the wait result is WAIT_OBJECT_0. When Infinite is set, TimeOut is replaced
      /// by 0xFFFFFFFF.
      /// </summary>
      public bool Wait_For_Existing_WatchDog (uint TimeOut, bool Infinite)
        {
        if (Infinite) TimeOut = INFINITE;
        return WaitForSingleObject (handle_Watchdog, TimeOut) == WAIT_OBJECT_0;
        }

      /// <summary>
      /// Opens the watchdog with this fixed name, stops it and closes its handle. It returns true
      /// whenever a handle was obtained. Any exception, or a missing watchdog, gives false.
      /// </summary>
      public static bool Register_Main_Application_Start_OK ()
        {
        try
          {
          IntPtr handle_Existing_WatchDog = OpenWatchDogTimer ("16L_WATCHDOG");

          if (handle_Existing_WatchDog != IntPtr.Zero)
            {
            // The results of stopping and closing are ignored; only success in opening decides the
            // return value.
            StopWatchDogTimer (handle_Existing_WatchDog);
            CloseWatchDogTimer (handle_Existing_WatchDog);
            return true;
            }
          }
        catch
          {
          }

        return false;
        }

      /// <summary>
      /// Sends one of two HAL control codes with no input and no output buffer. The kernel's result
      /// is discarded, and off Windows CE nothing is sent.
      /// </summary>
      public static void Change_LED_State (bool Turn_On)
        {
        int nBytesReturned = 0;
        IntPtr Buffer_Out = IntPtr.Zero;

        if (Turn_On)
          KernelIoControl (IOCTL_HAL_SET_LED1 (),
                             IntPtr.Zero, 0, out Buffer_Out, 0, ref nBytesReturned);
        else
          KernelIoControl (IOCTL_HAL_SET_LED0 (),
                             IntPtr.Zero, 0, out Buffer_Out, 0, ref nBytesReturned);
        }

      /////////////////////////////////////////////////////////////////////
      //Call Helper TKernelLibIoControl
      #region Kernel Helpers
      private static IntPtr CreateWatchDogTimer (string pszWatchDogName,
         uint dwPeriod, uint dwWait, enum_Watch_Dog_Default_Actions dwDfltAction, uint dwParam)
        {
        // Fills the by-name struct and asks the kernel to create the watchdog. The returned
        // handle, or zero, is the result.
        _WDAPIStruct WDAPI_Data;
        uint nBytesReturned = 0;

        WDAPI_Data.watchdog   = pszWatchDogName;
        WDAPI_Data.dwPeriod   = dwPeriod;
        WDAPI_Data.dwWait     = dwWait;
        WDAPI_Data.dwDfltAction = (uint)dwDfltAction;
        WDAPI_Data.dwParam    = dwParam;
        WDAPI_Data.dwFlags    = 0;

        // The WDAPI_CREATE operation code goes in the nOutBufSize slot with a null output buffer.
        return KernelLibIoControl (  (IntPtr) KMOD_CORE
                                   , IOCTL_KLIB_WDOGAPI
                                   , ref WDAPI_Data
                                   , (uint) Marshal.SizeOf (WDAPI_Data)
                                   , null, WDAPI_CREATE, ref nBytesReturned );
        }

      /// <summary>
      /// Same request shape as creation, but the timing and action fields are zero because only the
      /// name is needed for WDAPI_OPEN.
      /// </summary>
      private static IntPtr OpenWatchDogTimer (string pszWatchDogName)
        {
        _WDAPIStruct WDAPI_Data;
        uint nBytesReturned = 0;

        WDAPI_Data.watchdog   = pszWatchDogName;
        WDAPI_Data.dwPeriod   = 0;
        WDAPI_Data.dwWait     = 0;
        WDAPI_Data.dwDfltAction = 0;
        WDAPI_Data.dwParam    = 0;
        WDAPI_Data.dwFlags    = 0;

        /*IOCTL API Calls are implemented in the KernelLibIoControl function.
        Note that kernel library KMOD_CORE (= 1) */
        return KernelLibIoControl (  (IntPtr) KMOD_CORE
                                   , IOCTL_KLIB_WDOGAPI
                                   , ref WDAPI_Data
                                   , (uint) Marshal.SizeOf (WDAPI_Data)
                                   , null
                                   , WDAPI_OPEN                // Function 1 = Open the watchdog
                                   , ref nBytesReturned );
        }

      /// <summary>
      /// Sends WDAPI_START for the handle; any non-zero kernel reply counts as success.
      /// </summary>
      private static bool StartWatchDogTimer (IntPtr hWatchDog)
        {
        _WDAPIHandleStruct WDAPI_Data;
        uint nBytesReturned = 0;

        WDAPI_Data.watchdog   = hWatchDog;
        WDAPI_Data.dwPeriod   = 0;
        WDAPI_Data.dwWait     = 0;
        WDAPI_Data.dwDfltAction = 0;
        WDAPI_Data.dwParam    = 0;
        WDAPI_Data.dwFlags    = 0;

        return IntPtr.Zero !=
        KernelLibIoControl (  (IntPtr) KMOD_CORE
                            , IOCTL_KLIB_WDOGAPI
                            , ref WDAPI_Data
                            , (uint) Marshal.SizeOf (WDAPI_Data)
                            , null
                            , WDAPI_START
                            , ref nBytesReturned);
        }

      /// <summary>
      /// Internal and static, so code outside this type can also stop a watchdog by handle.
      /// </summary>
      internal static bool StopWatchDogTimer (IntPtr hWatchDog)
        {
        _WDAPIHandleStruct WDAPI_Data;
        uint nBytesReturned = 0;

        WDAPI_Data.watchdog   = hWatchDog;
        WDAPI_Data.dwPeriod   = 0;
        WDAPI_Data.dwWait     = 0;
        WDAPI_Data.dwDfltAction = 0;
        WDAPI_Data.dwParam    = 0;
        WDAPI_Data.dwFlags    = 0;

        return IntPtr.Zero !=
        KernelLibIoControl (  (IntPtr) KMOD_CORE
                            , IOCTL_KLIB_WDOGAPI
                            , ref WDAPI_Data
                            , (uint) Marshal.SizeOf (typeof (_WDAPIStruct))
                            , null
                            , WDAPI_STOP
                            , ref nBytesReturned );
        }

      /// <summary>
      /// Same as StartWatchDogTimer but sends WDAPI_REFRESH.
      /// </summary>
      private static bool RefreshWatchDogTimer (IntPtr hWatchDog)
        {
        _WDAPIHandleStruct WDAPI_Data;
        uint nBytesReturned = 0;

        WDAPI_Data.watchdog   = hWatchDog;
        WDAPI_Data.dwPeriod   = 0;
        WDAPI_Data.dwWait     = 0;
        WDAPI_Data.dwDfltAction = 0;
        WDAPI_Data.dwParam    = 0;
        WDAPI_Data.dwFlags    = 0;

        return IntPtr.Zero !=
        KernelLibIoControl (  (IntPtr) KMOD_CORE
                            , IOCTL_KLIB_WDOGAPI
                            , ref WDAPI_Data
                            , (uint) Marshal.SizeOf (typeof (_WDAPIStruct))
                            , null
                            , WDAPI_REFRESH
                            , ref nBytesReturned );
        }

      /// <summary>
      /// Returns false off Windows CE because the CloseHandle wrapper does not call the native
      /// function there.
      /// </summary>
      private static bool CloseWatchDogTimer (IntPtr hWatchDog)
        {
        return CloseHandle (hWatchDog);
        }

      private static int IOCTL_HAL_SET_LED0 ()
        {
        return CTL_CODE (FILE_DEVICE_HAL, 86, METHOD_BUFFERED, FILE_ANY_ACCESS);
        }

      private static int IOCTL_HAL_SET_LED1()
        {
        return CTL_CODE (FILE_DEVICE_HAL, 87, METHOD_BUFFERED, FILE_ANY_ACCESS);
        }

      /// <summary>
      /// Packs the fields as device type in bits 16 and up, access in bits 14-15, function in bits
      /// 2-13 and method in bits 0-1. For example, (0x101, 86, 0, 0) gives 0x01010000 | 0x158 =
      /// 0x01010158, and function 87 gives 0x0101015C.
      /// </summary>
      private static int CTL_CODE(int DeviceType, int Func, int Method, int Access)
        {
        return ((DeviceType) << 16) | ((Access) << 14) | ((Func) << 2) | (Method);
        }
      #endregion

      /////////////////////////////////////////////////////////////////////
      //Wrappers
      #region Wrappers
      private static IntPtr KernelLibIoControl(  IntPtr hLib
                                               , uint   dwIoControlCode
                                               , ref  _WDAPIStruct wdas
                                               , uint   nInBufSize
                                               , byte [] lpOutBuf
                                               , uint   nOutBufSize
                                               , ref uint   lpBytesReturned)
        {
        // Calls into coredll.dll only on Windows CE; elsewhere it returns IntPtr.Zero, which
        // callers read as failure.
        if (Environment.OSVersion.Platform == PlatformID.WinCE)
          return KernelLibIoControlCE (hLib, dwIoControlCode, ref wdas
                                       , nInBufSize
                                       , lpOutBuf, nOutBufSize, ref lpBytesReturned);
        return IntPtr.Zero;
        }

      private static IntPtr KernelLibIoControl (  IntPtr hLib
                                                , uint dwIoControlCode
                                                , ref _WDAPIHandleStruct wdas
                                                , uint nInBufSize
                                                , byte[] lpOutBuf
                                                , uint nOutBufSize
                                                , ref uint   lpBytesReturned )
        {
        if (Environment.OSVersion.Platform == PlatformID.WinCE)
          return KernelLibIoControlCE (hLib, dwIoControlCode, ref wdas
                                       , nInBufSize
                                       , lpOutBuf, nOutBufSize, ref lpBytesReturned);
        return IntPtr.Zero;
        }

      private static int KernelIoControl(  int     dwIoControlCode
                                         , IntPtr  lpInBuf
                                         , int     nInBufSize
                                         , out IntPtr   lpOutBuf
                                         , int     nOutBufSize
                                         , ref int lpBytesReturned )
        {
        // An out parameter must be assigned on every path, including the non-CE return of 0.
        lpOutBuf = IntPtr.Zero;
        if (Environment.OSVersion.Platform == PlatformID.WinCE)
          return KernelIoControlCE( dwIoControlCode, lpInBuf, nInBufSize
                                    , out lpOutBuf, nOutBufSize, ref lpBytesReturned);
        return 0;
        }

      private static bool CloseHandle(IntPtr hObject)
        {
        // Short-circuit evaluation skips the native call entirely off Windows CE.
        return Environment.OSVersion.Platform == PlatformID.WinCE && CloseHandleCE (hObject);
        }

      private static Int32 WaitForSingleObject (IntPtr hHandle, uint dwMilliseconds)
        {
        if (Environment.OSVersion.Platform == PlatformID.WinCE)
          return WaitForSingleObjectCE (hHandle, dwMilliseconds);
        // Off Windows CE this 0 equals WAIT_OBJECT_0, so Wait_For_Existing_WatchDog returns true
        // at once.
        return 0;
        }
      #endregion

      /// <summary>
      /// Same as Refresh, but without its boolean result.
      /// </summary>
      public void ToggleWatchDog( )
        {
        Refresh();
        }
      }
}
////////////////////////////////////////////////////////////////////

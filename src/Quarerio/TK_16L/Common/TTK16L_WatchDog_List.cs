using System;
using Quarerio.Common.Shared;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.Generic;
using Quarerio.Public;


namespace Quarerio.TK_16L.Common
{
    /// <summary>
    /// Класс - ответственна за периодический опрос списка зарегистрированных сторожевых таймеров
    /// </summary>
    internal static class TTK16L_WatchDog_List
    {
        /// <summary>
        /// Name shared by the requesting and the stopping side; both must use the same string for
        /// the stop request to be seen.
        /// </summary>
        internal const string event_stop_all_watchdogs_name = "TELESCOPE_TK16L_STOPALL_WD";
        private const uint STANDARD_RIGHTS_REQUIRED = 0x000F0000;
        private const uint SYNCHRONIZE = 0x00100000;
        /// <summary>
        /// Combined with SYNCHRONIZE and STANDARD_RIGHTS_REQUIRED to form the access mask passed
        /// when opening the stop event.
        /// </summary>
        private const uint event_flag_const = (0x00000001 | 0x00000002);

        /// <summary>
        /// Поток, периодически проверяющий состояния каждого сторожевого таймера с целью достоверного 
        /// обслуживания каждого сторожевого таймера.
        /// </summary>
        private static Thread _monitorWatchdogs = null;

        /// <summary>
        /// Список сторожевых таймеров
        /// </summary>
        private static List<TTK16L_WatchDog> watchdogs_list = new List<TTK16L_WatchDog>();

        // Open an existing event
        [DllImport("coredll.dll", EntryPoint = "OpenEvent", SetLastError = true)]
        private static extern IntPtr OpenEventCE(uint dwDesiredAccess, bool bInheritHandle, string lpName);


        /// <summary>
        /// Конструктор
        /// </summary>
        static TTK16L_WatchDog_List()
        {
            //Создать и запустить поток, периодически проверяющий состояния каждого зарегистрированного в системе сторожевого таймера
            if ( System.Environment.OSVersion.Platform == PlatformID.WinCE )
            {
                // The monitor thread is started only on WinCE; on other platforms nothing polls
                // the list and no warnings are written.
                _monitorWatchdogs = new Thread(ThreadMonitor);
                // Background so the monitor never keeps the process alive on exit.
                _monitorWatchdogs.IsBackground = true;
                _monitorWatchdogs.Priority = ThreadPriority.AboveNormal;
                _monitorWatchdogs.Start();
            }
        }

        /// <summary>
        /// Поток контроля состояния сторожевого таймера
        /// </summary>
        private static void ThreadMonitor()
        {
            while (true)
            {
                // Poll every 3 s; with the 10 s look-ahead below, a timer is normally reported
                // several times before it expires.
                Thread.Sleep(3000);

                // Held for the whole pass, so Add_WatchDog, Remove_WatchDog and Stop_All_WatchDogs
                // wait until the pass ends.
                lock (watchdogs_list)
                {
                    for ( int i = 0; i < watchdogs_list.Count; i++ )
                    {
                        // Look-ahead in ms: warn once a running timer is within 10 s of its
                        // RefreshPeriod. Example: period 30000, elapsed 21000 gives 31000 >=
                        // 30000, so rest = 9000 is reported.
                        int delta = 10000;
                        // Locks the same Stopwatch object that the watchdog itself may lock, so
                        // elapsed time is read consistently.
                        lock (watchdogs_list[i].Stopwatch)
                        {
                            if (watchdogs_list[i].Stopwatch.IsRunning && (watchdogs_list[i].Stopwatch.ElapsedMilliseconds + delta) >= watchdogs_list[i].RefreshPeriod)
                            {
                                // Для отладки
                                int rest = (int)(watchdogs_list[i].RefreshPeriod - watchdogs_list[i].Stopwatch.ElapsedMilliseconds);

                                // Not yet expired: only a warning, the timer keeps running.
                                if ( rest >= 0 )
                                {
                                    PrvDiagnose.WriteWarning(string.Format("{0} ms before watchdog reset, Name={1}, Period={2} ms", rest, watchdogs_list[i].Name, watchdogs_list[i].RefreshPeriod));
                                    continue;
                                }

                                // Between 0 and -1000 ms past expiry nothing is logged, leaving
                                // time for the device to reset. Beyond that the reset is taken as
                                // not having happened.
                                if ( rest < -1000 )
                                {
                                    PrvDiagnose.WriteError(string.Format("Controller is not reset by watchdog, Name={0}, Period={1} ms, Reset={2}", watchdogs_list[i].Name, watchdogs_list[i].RefreshPeriod, rest));
                                    // Resetting the Stopwatch stops it, so IsRunning is false and
                                    // this timer is not reported again until it is restarted.
                                    watchdogs_list[i].Stopwatch.Reset();     // Таймер выключился, остановка монитора
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Проверим, нет ли запроса на остановку всех сторожевых таймеров
        /// </summary>
        /// <returns></returns>
        public static bool Check_For_External_Stop_WatchDogs_Request()
        {
            // The event exists only if a requester created it (see RequestToStopWatchdogs); a zero
            // handle means no request is pending.
            IntPtr hHandle = API.OpenEvent(SYNCHRONIZE | STANDARD_RIGHTS_REQUIRED | event_flag_const, false, event_stop_all_watchdogs_name);
            if (hHandle == IntPtr.Zero)
                return false;

            // All timers are stopped before signalling, so the requester sees the signal only
            // after they are stopped.
            Stop_All_WatchDogs();

            // Signals the event back to the requester as confirmation, then releases this side's
            // handle.
            API.SetEvent(hHandle);
            API.CloseHandle(hHandle);

            return true;
        }

        /// <summary>
        /// Запрос на остановку сторожевых таймеров
        /// </summary>
        public static bool RequestToStopWatchdogs(out IntPtr hHandle)
        {
            // Manual-reset event created not signalled, so a wait on it returns only once the
            // watchdogs are stopped. The caller owns the returned handle and must close it.
            hHandle = API.CreateEvent(IntPtr.Zero, true, false, event_stop_all_watchdogs_name);
            return hHandle != IntPtr.Zero;
        }

        /// <summary>
        /// Добавление экземпляра сторожевого таймера в общий список контроля
        /// </summary>
        /// <param name="watchdog">Экземпляр класса TTK16L_WatchDog</param>
        internal static void Add_WatchDog(TTK16L_WatchDog watchdog)
        {
            lock (watchdogs_list)
            {
                // No duplicate check; adding the same instance twice gives it two entries.
                watchdogs_list.Add(watchdog);
            }
        }

        /// <summary>
        /// Удаление экземпляра сторожевого таймера из общего списка контроля
        /// </summary>
        /// <param name="watchdog">Экземпляр класса TTK16L_WatchDog</param>
        internal static void Remove_WatchDog(TTK16L_WatchDog watchdog)
        {
            lock (watchdogs_list)
            {
                watchdogs_list.Remove(watchdog);
            }
        }

        /// <summary>
        /// Процедура остановки всех заведенных сторожевых таймеров (перед рестартом системы)
        /// </summary>
        private static void Stop_All_WatchDogs()
        {
            lock (watchdogs_list)
            {
                for (int i = 0; i < watchdogs_list.Count; i++)
                {
                    // Each timer is stopped through its native handle before the list is cleared,
                    // so none is left running untracked.
                    TTK16L_WatchDog.StopWatchDogTimer(watchdogs_list[i].handle_Watchdog);
                }

                // After this, Remove_WatchDog on a stopped timer finds nothing and does nothing.
                watchdogs_list.Clear();
            }
        }

        private static IntPtr OpenEvent(uint dwDesiredAccess, bool bInheritHandle, string lpName)
        {
            // OpenEvent is available only through coredll on WinCE; elsewhere zero is returned,
            // which reads as "no request".
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                return OpenEventCE(dwDesiredAccess, bInheritHandle, lpName);
            // Не предусмотрено.
            return IntPtr.Zero;
        }
    }
}

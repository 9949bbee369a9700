using System;
using System.Text;
using System.IO;

using ComponentAce.Compression.Archiver;
using ComponentAce.Compression.ZipForge;

using Quarerio.TK_16L.Common;
using Quarerio.Common.Shared;
using System.Runtime.InteropServices;
namespace UpdateTKFirmware
{
    class Program
    {
        /// <summary>
        /// Printed in the startup banner only.
        /// </summary>
        static string _Version = "1.0";
        const Int32 _DebugStartSleep = 1000;

        /// <summary>
        /// Both modes refuse to proceed unless this image and _SelfExeFileName exist in
        /// _NandFlashPath, and every extraction opens the image from there.
        /// </summary>
        static string _FirmwareFileName = "tkosimage.rom";
        static string _NandFlashPath = @"\NANDFLASH\";
        static string _RootPath = @"\";
        static string _SelfExeFileName = "UpdateTKFirmware.exe";


        /// <summary>
        /// Compared as a substring of the lower-cased args[0], so "update" and "-Update" both
        /// select automatic mode.
        /// </summary>
        static string _CMDParamUpdate = "update";



        /// <summary>
        /// BackUpOriginalLauncherCfg moves this file to _BackUpLauncherCfgWithPath,
        /// RollBackSyntetic overwrites it, and RestoreOriginalLauncherCfg moves the backup back
        /// over it at the end of automatic mode.
        /// </summary>
        static string _MainLauncherCfgWithPath = @"\NANDFLASH\launcher.cfg";
        static string _BackUpLauncherCfgWithPath = @"\NANDFLASH\launcher.bkp";
        /// <summary>
        /// Removed by DeleteLauncherCmd near the end of automatic mode.
        /// </summary>
        static string _UpdateLauncherCmdWithPath = @"\NANDFLASH\launcher.cmd";


        /// <summary>
        /// Assigned to the archive after OpenArchive and before the validity check and extraction.
        /// </summary>
        static string _FirmwarePassword = "FIRMWARE_ARCHIVE_PASSWORD";
        /// <summary>
        /// Used both as a folder under _NandFlashPath on disk and as an entry folder inside the
        /// image; Restore0_0Folder relies on the two matching.
        /// </summary>
        static string _PathTo0_0 = @"0_0\";
        static string _FileQuarerioPublicDll = "Quarerio.Public.dll";
        static string _FileRemoteAdminExe = "RemoteAdmin.exe";
        static string _FileRemoteAdminPublicdll = "RemoteAdmin.Public.dll";
        static string _FileServerIp485exe = "ServerIp485.exe";

        /// <summary>
        /// Entry path inside the image, extracted in manual mode only.
        /// </summary>
        static string _FileManualUpdateLauncherCfg = @"MANUALUPDATE\launcher.cfg";

        /// <summary>
        /// Extracted with folders kept under the root, and Main runs the two scripts from
        /// \UPDATESCRIPTS\.
        /// </summary>
        static string _UpdateScriptesFolder = @"UPDATESCRIPTS\";
        static string _FileStartUpdateCmd = "startupdate.cmd";
        static string _FileFinishUpdateCmd = "finishupdate.cmd";

        /// <summary>
        /// Read in seconds; the automatic-mode wait multiplies it by 1000, giving 45000 ms.
        /// </summary>
        const int _StartDelay = 45; // seconds to system start delay

        /// <summary>
        /// Every entry under this image folder is extracted to the root in automatic mode.
        /// </summary>
        static string _FirmwareMainDir = @"OSIMAGE\";


        static string _FileLauncherCfg = "launcher.cfg";
        static string _FileRegXml = "reg.xml";//\\NANDFLASH\reg.xml
        /// <summary>
        /// Cleared by InitLog at the start of each run, then appended to one line per
        /// WriteToConsoleAndLog call.
        /// </summary>
        static string _FileLog = @"\NANDFLASH\updatefirmware.log";
        /// <summary>
        /// One watchdog shared by every step; Main starts it before choosing a mode, and the
        /// helpers call Refresh or ToggleWatchDog around work that can take long.
        /// </summary>
        static TTK16L_WatchDog _mainWD = new TTK16L_WatchDog("_autoupdatesoftware", 45000, 5, TTK16L_WatchDog.enum_Watch_Dog_Default_Actions.WDOG_RESET_DEVICE, 0);
        /// <summary>
        /// Restarted at the start of each extraction; the ZipForge callbacks read it so they
        /// refresh _mainWD only after 10 or 20 seconds have passed.
        /// </summary>
        static Quarerio.Public.Stopwatch _MainWDStopWatch = new Quarerio.Public.Stopwatch();

        #region -------------- Потоки ;Выполнение скриптов

        /// <summary>
        /// CreateProcess from the Windows CE coredll.dll; si is passed as a raw buffer, and pi,
        /// being a class, is marshalled by reference so the call can fill it.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool CreateProcess(string imageName, string cmdLine,
             IntPtr lpProcessAttributes, IntPtr lpThreadAttributes,
             bool boolInheritHandles, int dwCreationFlags, IntPtr
        lpEnvironment, IntPtr lpszCurrentDir, byte[] si, ProcessInfo pi);

        /// <summary>
        /// These carry the Win32 values of INFINITE, WAIT_FAILED, WAIT_TIMEOUT and STILL_ACTIVE.
        /// </summary>
        public static Int32 INFINITY = -1;
        public static Int32 WAIT_FAILED = -1;
        public static Int32 WAIT_TIMEOUT = 258;
        public static Int32 STILL_ACTIVE = 259;

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern Int32 WaitForSingleObject(IntPtr hHandle, Int32 dwMilliseconds);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern Boolean GetExitCodeProcess(IntPtr Handle, out Int32 Wait);

        /// <summary>
        /// Sequential layout matches the Win32 PROCESS_INFORMATION order: process handle, thread
        /// handle, process id, thread id.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ProcessInfo
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public Int32 ProcessId;
            public Int32 ThreadId;
        }

        #endregion
        /// <summary>
        /// Entry point that logs a banner, starts the watchdog and picks manual or automatic mode
        /// from the arguments.
        /// </summary>
        static void Main(string[] args)
        {

            InitLog();

            WriteToConsoleAndLog(DateTime.Now.ToString());


            WriteToConsoleAndLog("NPF QUARERIO 2009");
            WriteToConsoleAndLog("TK16L E422 RCHServer update firmware program");
            WriteToConsoleAndLog("VERSION : " + _Version);
            WriteToConsoleAndLog(" ");

            // The stopwatch and watchdog are started before the mode is chosen, so both modes run
            // with _mainWD already active.
            _MainWDStopWatch.Reset();
            _MainWDStopWatch.Start();
            _mainWD.Start();


            // A null array, an empty array, or a first argument without "update" all lead to
            // manual mode.
            if (args == null)
            {
                StartWithoutParams();
                return;
            }


            if (args.Length == 0)
            {
                StartWithoutParams();
                return;
            }

            if (!(args[0].ToLower().IndexOf(_CMDParamUpdate) > -1))
            {
                StartWithoutParams();
                return;
            }



            WriteToConsoleAndLog("Automatic mode started please wait " + _StartDelay.ToString() + " seconds");


            // The result is only logged; automatic mode continues whether it succeeds or not.
            if (!TTK16L_WatchDog.Register_Main_Application_Start_OK())
            {
                WriteToConsoleAndLog("Stop launcher watchdog failed !");
            }else
            {
                WriteToConsoleAndLog("Stop launcher watchdog");
            }

            Quarerio.Public.Stopwatch stopwatch = new Quarerio.Public.Stopwatch();
            stopwatch.Reset();
            stopwatch.Start();

            // Each one-second pass toggles the watchdog, so it is fed for the whole wait; with
            // _StartDelay 45 the loop runs about 45 passes before 45000 ms elapse.
            while (stopwatch.ElapsedMilliseconds < _StartDelay * 1000)
            {
                System.Threading.Thread.Sleep(1000);
                _mainWD.ToggleWatchDog();
            }

            // roll back syntetic
            RollBackSyntetic();


            // Синтетика отката  сделана

            if ((!File.Exists(_NandFlashPath + _FirmwareFileName)) || (!File.Exists(_NandFlashPath + _SelfExeFileName)))
            {
                // Reached after RollBackSyntetic has already replaced launcher.cfg, so returning
                // here leaves the substitute config and launcher.bkp on disk.
                WriteToConsoleAndLog("Not Exist : " + _NandFlashPath + _FirmwareFileName);
                WriteToConsoleAndLog("Not Exist : " + _NandFlashPath + _SelfExeFileName);
                WriteToConsoleAndLog("Reboot");
                return;
            }


            // Восстановление папки  0_0 из образа
            Restore0_0Folder();

            // Выгрузить скрипты из Образа

            ExtractFilesFromFirmware(_UpdateScriptesFolder + "*.*", @"\", "*.*", true,"");

            // The scripts folder has just been extracted to the root with folders kept; that
            // extraction's result is not checked before startupdate.cmd is run.
            _mainWD.Refresh();
            // Запуск _FileStartUpdateCmd
            StartScriptAndWaitForComplete(@"\" + _UpdateScriptesFolder + _FileStartUpdateCmd);

            // StartScriptAndWaitForComplete returns only once the script's process has ended, or
            // at once if it could not be started.
            _mainWD.Refresh();

            // Выгрузка файлов 

            if (ExtractFilesFromFirmware(_FirmwareMainDir + "*.*", @"\", "*.*", false,""))
            {
                // The extractor returns true even if single files failed, because
                // OnProcessFileFailureDelegate answers Ignore; false means the image failed
                // validation or an exception was thrown.
                _mainWD.Refresh();
                WriteToConsoleAndLog("Firmware extracted OK");

                // Последние операции в команде finishupdate.cmd
                
                WriteToConsoleAndLog(" FINAL OPERATION :");

                _mainWD.Refresh();

            }


            // Запуск _FileFinishUpdateCmd
            StartScriptAndWaitForComplete(@"\" + _UpdateScriptesFolder + _FileFinishUpdateCmd);

            // finishupdate.cmd runs whether or not the OSIMAGE extraction succeeded.
            _mainWD.Refresh();

            // Удалить запускной файл launcher.cmd

            DeleteLauncherCmd();



            //Восстановиь оригинальный файл конфигурации
            RestoreOriginalLauncherCfg();

            // Main ends after this log line; no restart call is made in this method.
            WriteToConsoleAndLog(" ");

            WriteToConsoleAndLog("Reboot");

        }

        /// <summary>
        /// Manual mode. The backup must precede RollBackSyntetic, which overwrites launcher.cfg; if
        /// the backup fails, the method stops before launcher.cfg is touched.
        /// </summary>
        public static void StartWithoutParams()
        {
            if ((!File.Exists(_NandFlashPath + _FirmwareFileName)) || (!File.Exists(_NandFlashPath + _SelfExeFileName)))
            {
                WriteToConsoleAndLog("FAILED ! ");
                WriteToConsoleAndLog("Not Exist : " + _NandFlashPath + _FirmwareFileName);
                WriteToConsoleAndLog("Not Exist : " + _NandFlashPath + _SelfExeFileName);
                return;
            }

            // сбросить глючный ватчдог
            _mainWD.ToggleWatchDog();

            // Восстановление папки  0_0 из образа
            Restore0_0Folder();

            _mainWD.ToggleWatchDog();
            //Сделать backup основного launcher.cfg
            if (!BackUpOriginalLauncherCfg())
            {
                WriteToConsoleAndLog("can not backup original " + _MainLauncherCfgWithPath);
                WriteToConsoleAndLog("Exit");
                return;
            }

            _mainWD.ToggleWatchDog();

            // Делаю синтетику отката
            RollBackSyntetic();

            _mainWD.ToggleWatchDog();


            //Выгрузить файл конфигурации в MANUALUPDATE в \NANDFLASH\
            ExtractFilesFromFirmware(_FileManualUpdateLauncherCfg, _NandFlashPath, "", false,"");


            // The extraction result is not checked; the method goes on to the endless wait either
            // way.
            _mainWD.ToggleWatchDog();

            WriteToConsoleAndLog(" ");
            WriteToConsoleAndLog("Manual Mode Finished , Starting Automatic Mode");
            WriteToConsoleAndLog("Controller will reboot 2 times , please wait for about 10 minutes until firmware update complete");
            WriteToConsoleAndLog("Please Wait " + _StartDelay.ToString() + " seconds until reset ");

            //Запустилось в ручном режиме, перегружаюсь в автоматическом режиме , заодно выгружу все необходимые файлы из образа прошивки
            while (true)
            {
                // The loop never exits and never calls _mainWD; the messages above tell the user a
                // reset follows within _StartDelay seconds, so the process only ends from outside
                // this code.
                Console.Write("*");
                System.Threading.Thread.Sleep(4000);
            }

        }

        /// <summary>
        /// For each of the four programs, extracts it from the image's 0_0 folder into
        /// \NANDFLASH\0_0\ only when File.Exists finds it missing; existing copies stay as they
        /// are. DoCreateDirs is true so the 0_0 folder is kept in the output path, which is the
        /// path the checks test. RemoteAdmin.exe and ServerIp485.exe are the two programs the
        /// substitute launcher.cfg names.
        /// </summary>
        public static void Restore0_0Folder()
        {
            WriteToConsoleAndLog("Checking 0_0");


            // проверить существует ли RemoteAdmin.Public.dll если нет - выгрузить 
            if (!File.Exists(_NandFlashPath + _PathTo0_0 + _FileRemoteAdminPublicdll))
            {
                ExtractFilesFromFirmware(_PathTo0_0 + _FileRemoteAdminPublicdll, _NandFlashPath, "", true, "");
            }

            // проверить существует ли RemoteAdmin.exe если нет - выгрузить 
            if (!File.Exists(_NandFlashPath + _PathTo0_0 + _FileRemoteAdminExe))
            {
                ExtractFilesFromFirmware(_PathTo0_0 + _FileRemoteAdminExe, _NandFlashPath, "", true, "");
            }


            // проверить существует ли Quarerio.Public.dll если нет - выгрузить 
            if (!File.Exists(_NandFlashPath + _PathTo0_0 + _FileQuarerioPublicDll))
            {
                ExtractFilesFromFirmware(_PathTo0_0 + _FileQuarerioPublicDll, _NandFlashPath, "", true, "");
            }

            // проверить существует ли ServerIp485.exe если нет - выгрузить 

            if (!File.Exists(_NandFlashPath + _PathTo0_0 + _FileServerIp485exe))
            {
                ExtractFilesFromFirmware(_PathTo0_0 + _FileServerIp485exe, _NandFlashPath, "", true, "");
            }

        }

        /// <summary>
        /// Makes up to 10 attempts, 5 seconds apart, so it sleeps about 50 s in all before
        /// returning false. An old launcher.bkp is deleted first because File.Move throws when the
        /// target exists. A missing launcher.cfg is logged and still counts as success.
        /// </summary>
        public static bool BackUpOriginalLauncherCfg()
        {
            int failed_count = 0;
            WriteToConsoleAndLog("Try backup original " + _MainLauncherCfgWithPath);
            while (failed_count < 10)
            {
                try
                {
                    _mainWD.Refresh();
                    if (File.Exists(_BackUpLauncherCfgWithPath))
                    {
                        File.Delete(_BackUpLauncherCfgWithPath);
                    }

                    if (File.Exists(_MainLauncherCfgWithPath))
                    {
                        File.Move(_MainLauncherCfgWithPath, _BackUpLauncherCfgWithPath);
                        WriteToConsoleAndLog(_MainLauncherCfgWithPath + " backup success to " + _BackUpLauncherCfgWithPath);
                    }
                    else
                    {
                        WriteToConsoleAndLog("Original " + _MainLauncherCfgWithPath + " not found ");
                    }



                    return true;
                }
                catch (Exception e)
                {
                    WriteToConsoleAndLog("back up exception " + e.Message);
                    System.Threading.Thread.Sleep(5000);
                    failed_count++;
                    continue;
                }

            }

            return false;
        }

        /// <summary>
        /// Uses the same 10-attempt, 5-second retry as the backup. An existing launcher.cfg is
        /// deleted first so the move can succeed. A missing launcher.bkp is logged, counts as
        /// success and leaves launcher.cfg unchanged. Main ignores the return value.
        /// </summary>
        public static bool RestoreOriginalLauncherCfg()
        {
            int failed_count = 0;
            WriteToConsoleAndLog("Try restore original " + _MainLauncherCfgWithPath);
            while (failed_count < 10)
            {
                try
                {
                    _mainWD.Refresh();
                    if (File.Exists(_BackUpLauncherCfgWithPath))
                    {
                        if (File.Exists(_MainLauncherCfgWithPath))
                        {
                            File.Delete(_MainLauncherCfgWithPath);
                        }

                        File.Move(_BackUpLauncherCfgWithPath, _MainLauncherCfgWithPath);
                        WriteToConsoleAndLog(_BackUpLauncherCfgWithPath + " restore success to " + _MainLauncherCfgWithPath);


                    }
                    else
                    {
                        WriteToConsoleAndLog("backup " + _BackUpLauncherCfgWithPath + " not found ");
                    }



                    return true;
                }
                catch (Exception e)
                {
                    WriteToConsoleAndLog("restore up exception " + e.Message);
                    System.Threading.Thread.Sleep(5000);
                    failed_count++;
                    continue;
                }

            }

            return false;
        }

        /// <summary>
        /// Uses the same 10-attempt retry; an absent launcher.cmd is logged and counts as success.
        /// </summary>
        public static bool DeleteLauncherCmd()
        {
            int failed_count = 0;
            WriteToConsoleAndLog("Try delete " + _UpdateLauncherCmdWithPath);
            while (failed_count < 10)
            {
                try
                {
                    _mainWD.Refresh();
                    if (File.Exists(_UpdateLauncherCmdWithPath))
                    {
                        File.Delete(_UpdateLauncherCmdWithPath);
                        WriteToConsoleAndLog(_UpdateLauncherCmdWithPath + " delete success ");


                    }
                    else
                    {
                        WriteToConsoleAndLog(_UpdateLauncherCmdWithPath + " not found ");
                    }



                    return true;
                }
                catch (Exception e)
                {
                    WriteToConsoleAndLog("delete up exception " + e.Message);
                    System.Threading.Thread.Sleep(5000);
                    failed_count++;
                    continue;
                }

            }

            return false;
        }


        /// <summary>
        /// Retries with no limit, one second apart and refreshing the watchdog each time, until
        /// launcher.cfg has been deleted (if present) and rewritten; it returns only after both
        /// succeed.
        /// </summary>
        public static void RollBackSyntetic()
        {
            // создать файл синтетики отката

            WriteToConsoleAndLog(" ROLL BACK SYNTETIC ");

            bool sub_cycle = true;
            while (sub_cycle)
            {
                if (File.Exists(_MainLauncherCfgWithPath))
                {
                    while (true)
                    {
                        try
                        {
                            WriteToConsoleAndLog(" DELETE " + _MainLauncherCfgWithPath);
                            try
                            {
                                // Setting attributes to Normal clears read-only so the delete can
                                // go through; a failure here is ignored and the delete is still
                                // tried.
                                System.IO.FileInfo varFileInfoDelete = new System.IO.FileInfo(_MainLauncherCfgWithPath);
                                varFileInfoDelete.Attributes = System.IO.FileAttributes.Normal;
                                varFileInfoDelete = null;
                            }
                            catch
                            {

                            }

                            File.Delete(_MainLauncherCfgWithPath);
                        }
                        catch (Exception e)
                        {

                            System.Threading.Thread.Sleep(1000);
                            _mainWD.Refresh();
                            WriteToConsoleAndLog(e.ToString());
                            // A failed delete repeats only the inner loop, so the existence check
                            // is not redone before the next try.
                            continue;
                        }
                        break;
                    }

                }

                try
                {
                    WriteToConsoleAndLog(" Creating file launcher.cfg syntetic");

                    // FileMode.Create truncates any existing file, so the result holds exactly
                    // these two ASCII lines.
                    FileStream aFile = new FileStream(_MainLauncherCfgWithPath, FileMode.Create, FileAccess.Write, FileShare.Read);
                    StreamWriter stw = new StreamWriter(aFile, System.Text.Encoding.ASCII);

                    stw.WriteLine(@"\NANDFLASH\0_0\RemoteAdmin.exe");
                    stw.WriteLine(@"\NANDFLASH\0_0\ServerIp485.exe");
                    stw.Close();
                    aFile.Close();



                    WriteToConsoleAndLog(" Created launcher.cfg syntetic");




                }
                catch (Exception e)
                {

                    System.Threading.Thread.Sleep(1000);
                    _mainWD.Refresh();
                    WriteToConsoleAndLog(e.ToString());
                    // A failed write restarts the outer loop, which deletes any partly written
                    // file before trying again.
                    continue;

                }
                break;
            }
        }


        /// <summary>
        /// Source is an entry path or mask inside the image, and Destination becomes BaseDir; mask
        /// appears only in the failure log. Callbacks are attached before OpenArchive, and the
        /// password is set after it and before the validity check and ExtractFiles.
        /// </summary>
        public static bool ExtractFilesFromFirmware(String Source, String Destination, String mask, bool DoCreateDirs, string ExcludeMask)
        {
            ZipForge aZipForge = null;

            try
            {

                // Restarting here gives each extraction a fresh interval before the callbacks
                // refresh the watchdog.
                _MainWDStopWatch.Reset();
                _MainWDStopWatch.Start();

                aZipForge = new ZipForge();
                aZipForge.Options.CreateDirs = DoCreateDirs;
                // Always-overwrite together with ReplaceReadOnly lets extracted files replace
                // existing ones, including read-only files.
                aZipForge.Options.Overwrite = OverwriteMode.Always;
                aZipForge.FileName = _NandFlashPath + _FirmwareFileName;

                aZipForge.Options.FlushBuffers = true;
                aZipForge.Options.ReplaceReadOnly = true;
                aZipForge.Options.Recurse = true;

                WriteToConsoleAndLog("open firmware " + aZipForge.FileName);

                aZipForge.OnProcessFileFailure += new ComponentAce.Compression.Archiver.BaseArchiver.OnProcessFileFailureDelegate(OnProcessFileFailureDelegate);
                aZipForge.OnExtractFile += new ComponentAce.Compression.Archiver.BaseArchiver.OnExtractFileDelegate(OnExtractFileDelegate);
                aZipForge.OnDiskFull += new ComponentAce.Compression.Archiver.BaseArchiver.OnDiskFullDelegate(OnDiskFullDelegate);
                aZipForge.OnConfirmProcessFile += new ComponentAce.Compression.Archiver.BaseArchiver.OnConfirmProcessFileDelegate(OnConfirmProcessFileDelegate);
                aZipForge.OnFileProgress += new BaseArchiver.OnFileProgressDelegate(OnFileProgressDelegate);
                aZipForge.OpenArchive(FileMode.Open);
                aZipForge.Password = _FirmwarePassword; // пароль 

                aZipForge.BaseDir = Destination;
                // Returns false without extracting anything; the finally block still runs.
                if (!aZipForge.IsValidArchiveFile())
                {
                    WriteToConsoleAndLog("firmware file invalid");
                    return false;
                }



                aZipForge.ExtractFiles(Source);
                aZipForge.CloseArchive();


                return true;
            }
            catch (Exception e)
            {
                WriteToConsoleAndLog("FIRMWARE EXCEPTION:" + e.Message);
                WriteToConsoleAndLog("Extract failed : " + Source + " " + Destination + " " + mask);
                WriteToConsoleAndLog(e.StackTrace);
                return false;

            }
            finally
            {
                // Runs on every path, so the archive is also closed and disposed after the
                // invalid-file return and after exceptions.
                aZipForge.CloseArchive();
                aZipForge.Dispose();
            }
        }


        /// <summary>
        /// Confirms every file and refreshes the watchdog once more than 10000 ms have passed. For
        /// example, a file confirmed 12 s after extraction began triggers Refresh and restarts the
        /// stopwatch, so the next refresh comes no sooner than 10 s later.
        /// </summary>
        static void OnConfirmProcessFileDelegate(object sender, string fileName, ProcessOperation operation,ref bool confirm)
        {
            confirm = true;
            if (_MainWDStopWatch.ElapsedMilliseconds > 10000)
            {
                _mainWD.Refresh();
                _MainWDStopWatch.Reset();
                _MainWDStopWatch.Start();
            }

        }

        /// <summary>
        /// Never cancels; refreshes on the same pattern as confirmation but with a 20000 ms
        /// threshold.
        /// </summary>
        static void OnFileProgressDelegate(object sender, string fileName, double progress, ProcessOperation operation, ProgressPhase progressPhase, ref bool cancel)
        {
            cancel = false;
            if (_MainWDStopWatch.ElapsedMilliseconds > 20000)
            {
                _mainWD.Refresh();
                _MainWDStopWatch.Reset();
                _MainWDStopWatch.Start();
            }
        }

        /// <summary>
        /// Logs the failure and answers Ignore, so the failed file is skipped and the remaining
        /// files are still extracted.
        /// </summary>
        static void OnProcessFileFailureDelegate(object sender, string fileName, ProcessOperation operation, int nativeError, int errorCode, string errorMessage, ref FailureAction action)
        {
            WriteToConsoleAndLog(" ");
            WriteToConsoleAndLog("Firmware: Process File Failure :" + fileName + "    " + errorMessage);
            action = FailureAction.Ignore;
            WriteToConsoleAndLog(" ");
        }


        static void OnExtractFileDelegate(object sender, ref string fileName, ref FileAttributes fileAttr, string comment)
        {
            WriteToConsoleAndLog(" Firmware : Extracting :" + fileName);
        }


        /// <summary>
        /// Cancels the operation on a full disk, which ends the extraction rather than skipping a
        /// file.
        /// </summary>
        static void OnDiskFullDelegate(object sender, int volumeNumber, string volumeFileName, ref bool cancel)
        {

            WriteToConsoleAndLog("Firmware: DISK FULL " + volumeFileName);
            cancel = true;
        }

        /// <summary>
        /// Removes the previous run's log so each run starts fresh; any error is swallowed so the
        /// update can still begin.
        /// </summary>
        public static void InitLog()
        {
            try
            {
                File.Delete(_FileLog);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes to the console first, then opens the log in Append mode and closes it on every
        /// call, so each line is written out before returning. File errors are ignored so logging
        /// can never stop the update.
        /// </summary>
        public static void WriteToConsoleAndLog(String s)
        {
            Console.WriteLine(s);
            try
            {
                FileStream aFile = new FileStream(_FileLog, FileMode.Append, FileAccess.Write, FileShare.Read);
                StreamWriter stw = new StreamWriter(aFile, System.Text.Encoding.ASCII);
                stw.WriteLine(DateTime.Now.ToLongTimeString()+ "  " + s);
                stw.Close();
                aFile.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs the script through cmd.exe /c and polls its exit code, waiting 3 seconds and
        /// refreshing the watchdog while it equals STILL_ACTIVE (259). Any other exit code ends the
        /// wait, and its value is not checked. If the process cannot be created the method logs and
        /// returns at once.
        /// </summary>
        public static void StartScriptAndWaitForComplete(String ScriptName)
        {
            // Zero-filled 128-byte buffer passed as the startup information.
            byte[] si = new byte[128];
            ProcessInfo pi = new ProcessInfo();

            WriteToConsoleAndLog("Start script " + ScriptName);
            bool success = CreateProcess("cmd.exe", "/c " + ScriptName, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, IntPtr.Zero, si, pi);
            if (!success)
            {
                WriteToConsoleAndLog("Start script failed");
                return;
            }
            int ec=0;
             while (true)
            {
                
                if (GetExitCodeProcess(pi.hProcess, out ec))
                {
                    if (ec != Program.STILL_ACTIVE)
                        break;

                    Console.Write("*");
                    System.Threading.Thread.Sleep(3000);
                    _mainWD.Refresh();


                   

                }
            }

            // Both handles that CreateProcess stored in pi are closed once the process has ended.
            API.CloseHandle(pi.hProcess);
            API.CloseHandle(pi.hThread);
            WriteToConsoleAndLog("exit code process got");

            WriteToConsoleAndLog("Script excuting finish");
        }
    }
}

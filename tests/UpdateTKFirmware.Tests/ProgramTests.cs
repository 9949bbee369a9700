using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace UpdateTKFirmware.Tests
{
    /// <summary>
    /// Runs the built program as a child process in a new folder that stands for the controller's
    /// root, with stubs/ (cmd.exe) on PATH.
    /// </summary>
    public class ProgramTests
    {
        const string Password = "FIRMWARE_ARCHIVE_PASSWORD";
        const string Fallback = "\\NANDFLASH\\0_0\\RemoteAdmin.exe\n\\NANDFLASH\\0_0\\ServerIp485.exe\n";
        static readonly string[] Files0_0 = { "RemoteAdmin.exe", "RemoteAdmin.Public.dll", "Quarerio.Public.dll", "ServerIp485.exe" };

        readonly string _root = Directory.CreateTempSubdirectory("tkroot").FullName;

        string InRoot(string name) { return Path.Combine(_root, name); }
        string Read(string name) { return File.ReadAllText(InRoot(name)); }
        void Write(string name, string text) { File.WriteAllText(InRoot(name), text); }

        /// <summary>
        /// The sample firmware image: name and content pairs, zipped with the given password.
        /// </summary>
        void MakeImage(string password)
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(InRoot(@"\NANDFLASH\tkosimage.rom"))))
            {
                zip.Password = password;
                string[] entries = {
                    "0_0/RemoteAdmin.exe", "image RemoteAdmin.exe", "0_0/RemoteAdmin.Public.dll", "image RemoteAdmin.Public.dll",
                    "0_0/Quarerio.Public.dll", "image Quarerio.Public.dll", "0_0/ServerIp485.exe", "image ServerIp485.exe",
                    "MANUALUPDATE/launcher.cfg", "\\NANDFLASH\\UpdateTKFirmware.exe update\n",
                    "UPDATESCRIPTS/startupdate.cmd", "ls > started.txt\n",
                    "UPDATESCRIPTS/finishupdate.cmd", "ls > finished.txt\n",
                    "OSIMAGE/a.txt", "image a", "OSIMAGE/sub/b.bin", "image b" };
                for (int i = 0; i < entries.Length; i += 2)
                {
                    zip.PutNextEntry(new ZipEntry(entries[i]));
                    byte[] data = Encoding.ASCII.GetBytes(entries[i + 1]);
                    zip.Write(data, 0, data.Length);
                }
            }
        }

        void LayOutController()
        {
            Write(@"\NANDFLASH\UpdateTKFirmware.exe", "program copy");
            Write(@"\NANDFLASH\launcher.cfg", "original");
            Write(@"\NANDFLASH\launcher.cmd", "update command");
        }

        static string StubsDir()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "cmd.exe")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, "stubs");
        }

        /// <summary>
        /// Returns the console output; manual mode is killed, as the watchdog would reset the
        /// controller, once it has finished.
        /// </summary>
        string Run(string args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "UpdateTKFirmware.dll") + "\" " + args);
            start.WorkingDirectory = _root;
            start.RedirectStandardOutput = true;
            start.Environment["PATH"] = StubsDir() + ":" + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(start))
            {
                StringBuilder output = new StringBuilder();
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    output.AppendLine(line);
                    if (line.StartsWith("Manual Mode Finished"))
                        process.Kill();
                }
                process.WaitForExit();
                return output.ToString();
            }
        }

        [Fact]
        public void ManualMode_RestoresFolder0_0_AndPreparesTheAutomaticRun()
        {
            MakeImage(Password);
            LayOutController();

            string output = Run("");

            Assert.Contains("Manual Mode Finished", output);
            foreach (string file in Files0_0)
                Assert.Equal("image " + file, Read(@"\NANDFLASH\0_0\" + file));
            Assert.Equal("original", Read(@"\NANDFLASH\launcher.bkp"));
            Assert.Equal("\\NANDFLASH\\UpdateTKFirmware.exe update\n", Read(@"\NANDFLASH\launcher.cfg"));
        }

        [Fact]
        public void ManualMode_WithoutImage_FailsAndChangesNothing()
        {
            LayOutController();

            string output = Run("");

            Assert.Contains("FAILED !", output);
            Assert.Contains(@"Not Exist : \NANDFLASH\tkosimage.rom", output);
            Assert.Contains(@"Not Exist : \NANDFLASH\UpdateTKFirmware.exe", output);
            Assert.DoesNotContain("Manual Mode Finished", output);
            Assert.Equal("original", Read(@"\NANDFLASH\launcher.cfg"));
            Assert.False(File.Exists(InRoot(@"\NANDFLASH\launcher.bkp")));
        }

        [Fact]
        public void AutomaticMode_RunsScriptsAroundTheImage_AndRestoresLauncherCfg()
        {
            MakeImage(Password);
            LayOutController();
            File.Move(InRoot(@"\NANDFLASH\launcher.cfg"), InRoot(@"\NANDFLASH\launcher.bkp"));
            Write(@"\NANDFLASH\launcher.cfg", "manual update");

            string output = Run("update");

            Assert.Contains("Firmware extracted OK", output);
            Assert.DoesNotContain(@"\b.bin", Read("started.txt"));
            Assert.Contains(@"\b.bin", Read("finished.txt"));
            Assert.Equal("image a", Read(@"\a.txt"));
            Assert.Equal("image b", Read(@"\b.bin"));
            foreach (string file in Files0_0)
                Assert.Equal("image " + file, Read(@"\NANDFLASH\0_0\" + file));
            Assert.False(File.Exists(InRoot(@"\NANDFLASH\launcher.cmd")));
            Assert.False(File.Exists(InRoot(@"\NANDFLASH\launcher.bkp")));
            Assert.Equal("original", Read(@"\NANDFLASH\launcher.cfg"));
        }

        [Fact]
        public void ImageThatIsNoZip_IsReportedInvalid_AndLeavesTheFallback()
        {
            LayOutController();
            Write(@"\NANDFLASH\tkosimage.rom", "no archive");

            Run("");

            Assert.Contains("firmware file invalid", Read(@"\NANDFLASH\updatefirmware.log"));
            Assert.Equal(Fallback, Read(@"\NANDFLASH\launcher.cfg"));
        }

        [Fact]
        public void ImageWithAnotherPassword_LogsEachFileAsFailed_AndWritesNone()
        {
            MakeImage("another password");
            LayOutController();

            Run("");

            string log = Read(@"\NANDFLASH\updatefirmware.log");
            foreach (string file in Files0_0)
            {
                Assert.Contains(@"Process File Failure :0_0\" + file, log);
                Assert.False(File.Exists(InRoot(@"\NANDFLASH\0_0\" + file)));
            }
            Assert.Contains(@"Process File Failure :MANUALUPDATE\launcher.cfg", log);
            Assert.Equal(Fallback, Read(@"\NANDFLASH\launcher.cfg"));
        }
    }
}

/*
 * Tests the scan-result INI reader and the scanner-manager protocol. ScanResultTests writes a
 * result file into a per-test temp folder and reads it back through ScanResult. Off Windows, a
 * module initializer sends the kernel32 imports of the WinApi assembly to a bundled shared
 * library. ScannerManagerTests runs ScannerManager's connect, reserve, scan and release steps
 * against VirtualScannerManagerProgram and collects its events in a blocking queue. ScanEvents
 * starts a scan and drains events up to ScanThreadCompleted, so every scan test sees the whole
 * sequence.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DravoNor.FB.ApeosPlus.CardsR.Scanner;
using DravoNor.FB.ApeosPlus.CardsR.Win32;
using Xunit;

namespace DravoNor.FB.ApeosPlus.CardsR.Tests
{
    public class ScanResultTests : IDisposable
    {
        /// <summary>On Linux, kernel32's INI-file functions come from the stand-in (stubs/IniFile).</summary>
        [ModuleInitializer]
        internal static void UseIniFileStandIn()
        {
            // The resolver covers every DllImport in the assembly that holds WinApi; returning
            // IntPtr.Zero falls back to the default lookup, so on Windows and for other libraries
            // nothing changes.
            NativeLibrary.SetDllImportResolver(typeof(WinApi).Assembly, (name, assembly, path) =>
                name.StartsWith("kernel32") && !OperatingSystem.IsWindows() ? NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "libkernel32ini.so")) : IntPtr.Zero);
        }

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cardsr-scan-" + Guid.NewGuid().ToString("N"));

        public ScanResultTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ReadsTheResultFileAndDeletesIt()
        {
            string path = Path.Combine(_dir, "result.ini");
            // The file mixes key casing (file1, File2), spaces around '=', a quoted value and a
            // comment line, and says FileCount=3 while giving only two file keys.
            File.WriteAllText(path, string.Join("\r\n",
                "[INFO]", "FileDesc=ScanResult", "Version = 2.1", "Application=\"C:\\Program Files\\CardsR\\uploader.exe\"", "LaunchMode=1",
                "[SCAN]", "Duplex=4", "ScanMode=0", "ColorMode=-1", "PaperSize=2", "FaceUp=1",
                "; the scanned images", "[files]", "FileCount=3", "file1=/tmp/名刺_001.jpg", "File2=/tmp/名刺_002.jpg", "KeywordFile=" + new string('k', 300)));

            ScanResult result = new ScanResult(path);
            Assert.True(result.IsExist);
            // The quotes around Application are dropped, and the spaces around Version's '=' are
            // ignored.
            Assert.Equal(("ScanResult", "2.1", "C:\\Program Files\\CardsR\\uploader.exe", 1), (result.FileDesc, result.Version, result.Application, result.LaunchMode));
            Assert.Equal((4, 0, -1, 2, 1), (result.Duplex, result.ScanMode, result.ColorMode, result.PaperSize, result.FaceUp));
            // Files has FileCount entries, and the missing third one reads as an empty string.
            Assert.Equal(new[] { "/tmp/名刺_001.jpg", "/tmp/名刺_002.jpg", "" }, result.Files);
            // The 300-character value comes back cut to 259 characters rather than being rejected.
            Assert.Equal(259, result.KeywordFile.Length);

            // Delete removes the file, and a second Delete on the now-missing file still returns
            // true.
            Assert.True(result.Delete());
            Assert.False(result.IsExist);
            Assert.True(result.Delete());
        }

        [Fact]
        public void MissingFileGivesEmptyValues()
        {
            // For a missing file every string reads as empty and every number as 0, so Files is
            // empty.
            ScanResult result = new ScanResult(Path.Combine(_dir, "missing.ini"));
            Assert.False(result.IsExist);
            Assert.Equal(("", "", 0, 0), (result.FileDesc, result.KeywordFile, result.FaceUp, result.FileCount));
            Assert.Empty(result.Files);
        }
    }

    public class ScannerManagerTests
    {
        private const string AppKey = "cardsr-app-key";
        private const string InstalledPath = "C:\\Program Files\\Scanner\\Manager.exe";
        private readonly BlockingCollection<string> _events = new BlockingCollection<string>();
        /// <summary>
        /// Four connect tries keep the failing connect short, and the FindWindow counts asserted
        /// below follow from ConnectTryCount.
        /// </summary>
        private readonly VirtualScannerManagerProgram _program = new VirtualScannerManagerProgram(AppKey) { ConnectTryCount = 4, ConnectTryTerm = 1 };

        public ScannerManagerTests()
        {
            // Subscribed as MainWindow.SetUpScannerManager does.
            _program.ApplicationNotInstalled += (s, e) => _events.Add("ApplicationNotInstalled");
            _program.ApplicationLaunchFailed += (s, e) => _events.Add("ApplicationLaunchFailed");
            _program.ApplicationConnectFailed += (s, e) => _events.Add("ApplicationConnectFailed");
            _program.ControlReserved += (s, e) => _events.Add("ControlReserved");
            _program.ControlReserveFailed += (s, e) => _events.Add("ControlReserveFailed");
            _program.ScanSucceeded += (s, e) => _events.Add("ScanSucceeded");
            _program.ScanFailed += (s, e) => _events.Add("ScanFailed");
            _program.ControlReleased += (s, e) => _events.Add("ControlReleased");
            _program.ControlReleaseFailed += (s, e) => _events.Add("ControlReleaseFailed");
            _program.ScanThreadCompleted += (s, e) => _events.Add("ScanThreadCompleted");
        }

        /// <summary>
        /// Starts a scan and takes events until ScanThreadCompleted, each within five seconds; the
        /// array keeps their order, so the assertions compare the full sequence.
        /// </summary>
        private string[] ScanEvents()
        {
            _program.ScanStart();
            string[] events = new string[0];
            while (!events.Contains("ScanThreadCompleted"))
            {
                Assert.True(_events.TryTake(out string e, TimeSpan.FromSeconds(5)), "no event came");
                events = events.Append(e).ToArray();
            }
            return events;
        }

        [Fact]
        public void ConnectFindsARunningProgram()
        {
            // With the window already there, Connect succeeds without raising any event or
            // starting the process.
            _program.Running = true;
            Assert.True(_program.Connect());
            Assert.Empty(_events);
            Assert.DoesNotContain(_program.Calls, c => c.StartsWith("Start"));
        }

        [Fact]
        public void ConnectStartsTheInstalledProgramAndWaitsForItsWindow()
        {
            _program.InstalledPath = InstalledPath;
            _program.StartupLookups = 3;
            Assert.True(_program.Connect());
            Assert.Empty(_events);
            Assert.Equal(5, _program.Calls.Count(c => c.StartsWith("FindWindow")));
            Assert.Contains("Start " + InstalledPath, _program.Calls);
        }

        [Fact]
        public void ConnectFailuresAreReported()
        {
            // With InstalledPath null nothing is installed, so Connect reports
            // ApplicationNotInstalled.
            Assert.False(_program.Connect());
            Assert.Equal(new[] { "ApplicationNotInstalled" }, _events.ToArray());

            _program.InstalledPath = InstalledPath;
            // Installed but not startable gives ApplicationLaunchFailed.
            _program.Launchable = false;
            Assert.False(_program.Connect());
            Assert.Equal("ApplicationLaunchFailed", _events.ToArray().Last());

            _program.Launchable = true;
            // -1 keeps the window from ever appearing: Connect looks once, starts the program,
            // looks ConnectTryCount more times and then reports ApplicationConnectFailed.
            _program.StartupLookups = -1;
            _program.Calls.Clear();
            Assert.False(_program.Connect());
            Assert.Equal("ApplicationConnectFailed", _events.ToArray().Last());
            Assert.Equal(1 + 4, _program.Calls.Count(c => c.StartsWith("FindWindow")));
        }

        [Fact]
        public void ScanStartReservesThenScansBothSidesOrOne()
        {
            _program.Running = true;
            _program.Connect();
            // Reserve comes first, then the scan, then the thread's completion; after the scan the
            // reservation still belongs to AppKey.
            _program.IsBothSideScan = true;
            Assert.Equal(new[] { "ControlReserved", "ScanSucceeded", "ScanThreadCompleted" }, ScanEvents());
            Assert.Equal(AppKey, _program.ReservedBy);
            _program.IsBothSideScan = false;
            ScanEvents();
            Assert.Equal(new[] { "ScanBothSides", "ScanOneSide" }, _program.Calls.Where(c => c.StartsWith("Scan")));

            // Reserve still answers nonzero because AppKey already holds the scanner, but the scan
            // command gets zero, which must come out as ScanFailed.
            _program.ScanFails = true;
            Assert.Equal(new[] { "ControlReserved", "ScanFailed", "ScanThreadCompleted" }, ScanEvents());
        }

        [Fact]
        public void ScanStartWithTheScannerHeldElsewhereFailsToReserve()
        {
            _program.Running = true;
            _program.ReservedBy = "another-app";
            _program.Connect();
            Assert.Equal(new[] { "ControlReserveFailed", "ScanThreadCompleted" }, ScanEvents());
            Assert.DoesNotContain(_program.Calls, c => c.StartsWith("Scan"));
        }

        [Fact]
        public void ReleaseControlGivesTheScannerBack()
        {
            _program.Running = true;
            _program.Connect();
            // Before any reservation, ReleaseControl raises no event at all.
            _program.ReleaseControl(false);
            Assert.Empty(_events);

            ScanEvents();
            _program.ReleaseControl(false);
            Assert.Equal("ControlReleased", _events.Take());
            Assert.Null(_program.ReservedBy);

            _program.ReservedBy = "another-app";
            _program.ReleaseControl(true);
            Assert.Equal("ControlReleaseFailed", _events.Take());
            Assert.Equal("another-app", _program.ReservedBy);
        }
    }
}

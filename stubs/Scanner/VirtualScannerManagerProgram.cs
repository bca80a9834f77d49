// Stand-in for the scanner manager program and the Windows calls that reach it (window lookup,
// WM_COPYDATA, the registry, process start), which can't be had here: a ScannerManager whose
// internal virtual WinApi_* wrappers play the program. It is installed (its path in the registry)
// or not; it starts, or fails to, and its window appears after some lookups, or never; it answers
// the reserve, scan and release requests for the app key that holds the scanner. Compiled into the
// test project.
using System;
using System.Collections.Generic;
using DravoNor.FB.ApeosPlus.CardsR.Win32;

namespace DravoNor.FB.ApeosPlus.CardsR.Scanner
{
    internal class VirtualScannerManagerProgram : ScannerManager
    {
        private static readonly IntPtr Window = new IntPtr(0x4711);
        private readonly object _lock = new object();
        private int _lookupsUntilWindow = -1;

        public VirtualScannerManagerProgram(string appKey) : base(appKey)
        {
        }

        /// <summary>The program's path in the registry; null when it is not installed.</summary>
        public string InstalledPath { get; set; }

        /// <summary>Whether starting the program works.</summary>
        public bool Launchable { get; set; } = true;

        /// <summary>How many window lookups after the start find nothing yet; -1: the window never appears.</summary>
        public int StartupLookups { get; set; }

        /// <summary>Whether the program's window is there.</summary>
        public bool Running { get; set; }

        /// <summary>The app key that holds the scanner, or null.</summary>
        public string ReservedBy { get; set; }

        /// <summary>Whether a scan fails (no paper, scanner off).</summary>
        public bool ScanFails { get; set; }

        public readonly List<string> Calls = new List<string>();

        internal override IntPtr WinApi_FindWindow(string lpClassName, string lpWindowName)
        {
            lock (_lock)
            {
                Calls.Add("FindWindow " + lpClassName);
                if (!Running && _lookupsUntilWindow >= 0 && _lookupsUntilWindow-- == 0)
                {
                    Running = true;
                }
                return Running && lpClassName == Properties.Settings.Default.SsManagerClassName ? Window : IntPtr.Zero;
            }
        }

        internal override string WinApi_GetRegistryValue(string keyName)
        {
            lock (_lock)
            {
                Calls.Add("Registry " + keyName);
                return keyName == Properties.Settings.Default.SsManagerInstalledPathRegKey ? InstalledPath : null;
            }
        }

        internal override bool WinApi_StartProcess(string path)
        {
            lock (_lock)
            {
                Calls.Add("Start " + path);
                if (!Launchable || path != InstalledPath)
                {
                    return false;
                }
                _lookupsUntilWindow = StartupLookups;
                return true;
            }
        }

        internal override IntPtr WinApi_SendMessageForString(IntPtr hWnd, int msg, int wParam, ref WinApi.COPYDATASTRUCT_FOR_STRING lParam)
        {
            lock (_lock)
            {
                Command command = (Command)(int)lParam.dwData;
                Calls.Add(command.ToString());
                if (hWnd != Window || !Running || msg != WinApi.WM_COPYDATA)
                {
                    return IntPtr.Zero;
                }
                string appKey = lParam.lpData;
                bool holder = ReservedBy == appKey;
                switch (command)
                {
                    case Command.Reserve:
                        if (ReservedBy == null)
                        {
                            ReservedBy = appKey;
                            holder = true;
                        }
                        break;
                    case Command.ScanOneSide:
                    case Command.ScanBothSides:
                        holder = holder && !ScanFails;
                        break;
                    case Command.Release:
                        ReservedBy = holder ? null : ReservedBy;
                        break;
                }
                return holder ? new IntPtr(1) : IntPtr.Zero;
            }
        }
    }
}

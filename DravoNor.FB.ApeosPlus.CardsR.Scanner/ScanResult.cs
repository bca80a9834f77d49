using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using DravoNor.FB.ApeosPlus.CardsR.Win32;

namespace DravoNor.FB.ApeosPlus.CardsR.Scanner
{
    public class ScanResult
    {
        public readonly string FilePath;

        private const string SN_INFO = "INFO";
        /// <summary>
        /// Product/Service Name
        /// </summary>
        public readonly string FileDesc;
        /// <summary>
        /// The program version.
        /// </summary>
        public readonly string Version;
        /// <summary>
        /// The application name.
        /// </summary>
        public readonly string Application;
        /// <summary>
        /// The application setting information.
        /// </summary>
        public readonly string AppSetting;
        /// <summary>
        /// Application Initiation Mode
        /// </summary>
        public readonly int LaunchMode;
        /// <summary>
        /// The name of the ScanSnap.
        /// </summary>
        public readonly string ScannerName;

        private const string SN_SCAN = "SCAN";
        /// <summary>
        /// The scanning mode.
        /// (1:Rear size 1
        /// 2:Rear size 2
        /// 3:Rear size 3
        /// 4:Front size 1
        /// 5:Front size 2
        /// 6:Front size 3)
        /// </summary>
        public readonly int Duplex;
        /// <summary>
        /// The scan mode.
        /// (0:ADF
        /// 1:Manual
        /// 2:SV600 Automatic
        /// 3:SV600 Automatic Photo
        /// 4:SV600 Automatic Document
        /// 5:FB7x40 Flatbed
        /// 6:ADF M(Manual-fed Scanning)
        /// 7:Manual Photo
        /// 8:Manual Document
        /// 9:ADF Chart
        /// 10:Manual Chart)
        /// </summary>
        public readonly int ScanMode;
        /// <summary>
        /// The color mode.
        /// (-1:Black and White
        /// 0:Gray scale
        /// 1:Color
        /// 2:Automatic color determination(Color scan when set to 1; otherwise, monochrome)
        /// 3:Automatic color determination(Gray-scale scan when set to 0; otherwise, monochrome))
        /// </summary>
        public readonly int ColorMode;
        /// <summary>
        /// The paper size.
        /// (0:User-defined size
        /// 1:A5
        /// 2:Business Card
        /// 3:Card
        /// 4:A4 (This represents A4 Long in fi-700P mode.)
        /// 5:B5
        /// 6:A6
        /// 7:US Letter
        /// 8:US Legal
        /// 9:A Letter
        /// 10:B Letter
        /// 11:C Letter
        /// 12:D Letter
        /// 13:E Letter
        /// 14:Page Fit
        /// 15:B Card
        /// 16:A Card
        /// 17:US Letter Long 1-over
        /// 18:US Letter Long 2-over
        /// 19:US Letter Long 3-over
        /// 20:US Legal Long 1-over
        /// 21:US Legal Long 2-over
        /// 22:US Legal Long 3-over
        /// 23:A4R
        /// 24:A5R
        /// 25:Variable Size 1
        /// 26:Variable Size 2
        /// 27:Configure Size for Scanning Screen
        /// 28:15M Tall
        /// 29:A1
        /// 30:A2
        /// 31:A3
        /// 32:B1
        /// 33:B2
        /// 34:B3
        /// 35:US Tabloid
        /// 36:US Tabloid Long 1-over
        /// 37:US Tabloid Long 2-over
        /// 38:US Tabloid Long 3-over
        /// 39:US Ledger
        /// 40:Long Mode(Maximum Height)
        /// 41:Long Mode(Maximum Width x Maximum Height)
        /// 42:Durable Card/ID Card
        /// 43:Custom</summary>
        public readonly int PaperSize;
        /// <summary>
        /// The scanned media was discharged with its scanned side up
        /// (0:OFF
        /// 1:ON)
        /// </summary>
        public readonly int FaceUp;

        private const string SN_FILES = "FILES";
        /// <summary>
        /// The number files.
        /// </summary>
        public readonly int FileCount;
        /// <summary>
        /// The file path.
        /// </summary>
        public readonly List<string> Files;
        /// <summary>
        /// The keyword file.
        /// </summary>
        public readonly string KeywordFile;

        /// <summary>
        /// Checked on the file system at every call, not at construction.
        /// </summary>
        public bool IsExist
        {
            get
            {
                return File.Exists(this.FilePath);
            }
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Reads every value once, here; later changes to the file are not seen. A missing file
        /// throws nothing and leaves every string "" and every number 0, so check IsExist to tell
        /// that apart from real values.
        /// </summary>
        public ScanResult(string filePath)
        {
            Log.DebugFormat("ScanResult({0})", filePath);
            this.FilePath = filePath;
            // Created before the loop below so Files is never null, even when FileCount is 0.
            this.Files = new List<string>();
            this.FileDesc = this.GetStrValue(SN_INFO, "FileDesc");
            this.Version = this.GetStrValue(SN_INFO, "Version");
            this.Application = this.GetStrValue(SN_INFO, "Application");
            this.AppSetting = this.GetStrValue(SN_INFO, "AppSetting");
            this.LaunchMode = this.GetIntValue(SN_INFO, "LaunchMode");
            this.ScannerName = this.GetStrValue(SN_INFO, "ScannerName");

            this.Duplex = this.GetIntValue(SN_SCAN, "Duplex");
            this.ScanMode = this.GetIntValue(SN_SCAN, "ScanMode");
            this.ColorMode = this.GetIntValue(SN_SCAN, "ColorMode");
            this.PaperSize = this.GetIntValue(SN_SCAN, "PaperSize");
            this.FaceUp = this.GetIntValue(SN_SCAN, "FaceUp");

            this.FileCount = this.GetIntValue(SN_FILES, "FileCount");
            // Keys are numbered from 1 (File1 … FileN). A missing FileN adds "" instead of being
            // skipped, so the list keeps one entry per counted file.
            for (int i = 1; i <= this.FileCount; i++)
            {
                this.Files.Add(this.GetStrValue(SN_FILES, String.Format("File{0}", i)));
            }
            this.KeywordFile = this.GetStrValue(SN_FILES, "KeywordFile");
        }

        public bool Delete()
        {
            Log.Debug("Delete()");
            try
            {
                // A file that is already gone still counts as success, because File.Delete does
                // not throw for it.
                File.Delete(this.FilePath);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Delete", ex);
                return false;
            }
        }

        public bool DeleteDirectory(string DirPath)
        {
            Log.Debug("DeleteDirectory()");
            try
            {
                // Not recursive, so a folder that still holds files or subfolders fails. The
                // exception is logged and the method returns false.
                Directory.Delete(DirPath, false);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Delete Directory", ex);
                return false;
            }
        }

        private string GetStrValue(string sectionName, string keyName)
        {
            StringBuilder sb = new StringBuilder(260);
            // An absent key or file gives the "" default. A value longer than 259 characters comes
            // back cut short, since one slot of the 260 holds the terminating null.
            WinApi.GetPrivateProfileString(sectionName, keyName, "", sb, (uint)sb.Capacity, this.FilePath);
            return sb.ToString();
        }

        private int GetIntValue(string sectionName, string keyName)
        {
            // An absent key or file gives 0, which cannot be told apart from a stored 0. For
            // example, ScanMode 0 also means ADF and PaperSize 0 means user-defined size.
            return (int)WinApi.GetPrivateProfileInt(sectionName, keyName, 0, this.FilePath);
        }
    }
}

/*
 * Decides at startup, through a named mutex, whether this process is the primary instance of the
 * uploader. The primary instance started without arguments resolves the upload, local database and
 * shared database paths and opens the main window. With arguments, it joins them into a scan
 * result file path and deletes that result together with the .jpg files in the folder of its first
 * listed file. A second instance with arguments sends the joined path to the primary's main window
 * by WM_COPYDATA and ends, while one without arguments only logs an error. The static constructor
 * must set the log base path environment variable before any logger is created, and
 * Application_Exit releases the mutex only in the process that owns it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using log4net;
using DravoNor.FB.ApeosPlus.CardsR.Properties;
using DravoNor.FB.ApeosPlus.CardsR.Scanner;
using DravoNor.FB.ApeosPlus.CardsR.Win32;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// <c>App</c>の相互作用ロジックです.
    /// </summary>
    public partial class App : Application
    {
        /// プライマリインスタンスとして動作しているか否か.
        /// プライマリインスタンスとして動作していないならば、雛形プロセスに過ぎない
        /// <seealso cref="App.Application_Startup"/>
        /// <seealso cref="App.Application_Exit"/>
        private bool IsPrimaryProcess;

        /// <summary>
        /// シングルインスタンス確保用のミューテックス.
        /// </summary>
        private Mutex mutex = new Mutex(false, "DravoNor.FB.ApeosPlus.CardsRUploader");

        #region ロガー

        /// <summary>
        /// 基本ロガー.
        /// </summary>
        private static readonly ILog Log;
        
        /// <summary>
        /// 操作ロガー.
        /// 操作ログの出力に使用する.
        /// </summary>
        private static readonly ILog OperationLogger;
        
        /// <summary>
        /// エラーロガー.
        /// エラーログの出力に使用する.
        /// </summary>
        private static readonly ILog ErrorLogger;

        #endregion
        #region 性質(プロパティ)
        /// <summary>
        /// アップロードデータのパス
        /// </summary>
        public static string UploadDataPath { get; private set; }
        #endregion

        #region 性質(プロパティ)
        /// <summary>
        /// データベースファイルの格納フォルダパス
        /// </summary>
        public static String DatabaseFullPath { get; private set; }
        #endregion

        #region 性質(プロパティ)
        /// <summary>
        /// 共有データベースファイルの格納フォルダパス
        /// </summary>
        public static String CommonDatabaseFullPath { get; private set; }
        #endregion

        #region 操作(メソッド)
        /// <summary>
        /// コンストラクタ
        /// </summary>
        static App()
        {
            //log4netによるログ出力先変更のため、先に環境変数にベースパスパスを設定
            Environment.SetEnvironmentVariable(Settings.Default.LogBasePathEnvironmentVariableName,GetLogBasePath());
            // The loggers are fetched only after the environment variable is set, so any logger
            // configuration that expands that variable sees the resolved folder.
            Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            OperationLogger = LogManager.GetLogger("OperationLogger");
            ErrorLogger = LogManager.GetLogger("ErrorLogger");
        }

        /// <summary>
        /// アプリケーションの起動時に呼び出されます.
        /// </summary>
        /// <param name="sender">イベント呼出し元</param>
        /// <param name="e">イベント引数</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
                Log.Debug("Application_Startup()");
            // The scan image folder is ensured before the instance check, so every launch creates
            // it whether it becomes primary or not; the returned path is not used here.
            CreateScanImagePath();

            // WaitOne with a zero timeout tests the mutex without blocking; true means this
            // process now owns it and must release it in Application_Exit.
            if (mutex.WaitOne(0, false)) {
                // シングルインスタンスの確保に成功した場合
                IsPrimaryProcess = true;

                if (e.Args.Length==0) {
                    PutOpeLog("アプリケーションが起動されました。");
                    // Returning here skips Shutdown, so the main window keeps the primary process
                    // alive.
                    ShowMainProcWindow();
                    return;
                } else {

                    // 引数があった場合は、引数に渡されたスキャン結果ファイルを削除して終了
                    // シングルインスタンスの確保に成功したため、ScanSnapマネージャーの起動の始動ボタン押下と判断可能
                    PutOpeLog("アプリケーションが起動されました。(スキャン中止による結果破棄モード)");

                    if (e.Args.Length>0) {
                        // A path containing spaces arrives split into several arguments, and
                        // joining them with single spaces rebuilds it: the args "C:\My" and
                        // "Scans\r.txt" become "C:\My Scans\r.txt".
                        String scanResultFilePath = "";
                        for (int i=0;i<e.Args.Length;i++) {
                            Log.Debug("arg:"+i+e.Args[i]);
                            if (i==e.Args.Length-1) {
                                scanResultFilePath = scanResultFilePath + e.Args[i];
                            } else {
                                scanResultFilePath = scanResultFilePath + e.Args[i] + " ";
                            }
                        }
                        // After the result is discarded, control falls through to Shutdown, so
                        // this primary process never shows a window.
                        DeleteScanResult(scanResultFilePath);
                    }
                }
            } else {

                // シングルインスタンスの確保に失敗した場合
                if (e.Args.Length>0) {
                    // コマンドライン引数に何か指定されている場合
                    // それ、スキャン結果のファイルパス
                    String scanResultFilePath = "";
                    // The path is rebuilt the same way as in the primary branch, so both branches
                    // receive an identical string.
                    for (int i=0;i<e.Args.Length;i++) {
                        Log.Debug("arg:"+i+e.Args[i]);
                        if (i==e.Args.Length-1) {
                            scanResultFilePath = scanResultFilePath + e.Args[i];
                        } else {
                            scanResultFilePath = scanResultFilePath + e.Args[i] + " ";
                        }
                    }
                    // The second process only forwards the path; the primary's window does the
                    // actual handling.
                    RedirectToMainProc(scanResultFilePath);
                } else {
                    // コマンドライン引数に何も指定されていない場合
                    // 二重起動ならメッセージ表示して終わり
                    PutErrLog("重複起動されましたが引数が指定されていません。");
                }

            }
            // Reached on every path except the primary start without arguments, and it raises the
            // Exit event handled by Application_Exit.
            Shutdown();
        }

        /// <summary>
        /// アプリケーションの終了時に呼び出されます.<br/>
        /// アプリケーション全体の作業の中断、各種リソースの解放を行います.
        /// </summary>
        /// <param name="sender">イベント呼出し元</param>
        /// <param name="e">イベント引数</param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            Log.Debug("Application_Exit()");
            // The mutex is set to null after disposal, so a repeated call skips this block.
            if (mutex!=null) {

                Log.Debug("mutex.Dispose()");
                // shutdown処理で動作したプロセスがプライマリの場合
                if (IsPrimaryProcess) {
                    // Only the owning process may release the mutex; ReleaseMutex from a non-owner
                    // throws an ApplicationException.
                    mutex.ReleaseMutex();
                }

                mutex.Close();
                mutex.Dispose();
                mutex = null;
            }
            if (IsPrimaryProcess) {
                PutOpeLog("アプリケーションが終了しました。");
            }
        }

        /// <summary>
        /// メインウィンドウを表示する.
        /// </summary>
        private void ShowMainProcWindow()
        {
            Log.Debug("ShowMainProcWindow()");
            // These static paths are set only in the primary start without arguments, so they stay
            // null in every other process; each getter also creates its folder if missing.
            UploadDataPath = GetUploadDataPath();
            DatabaseFullPath = GetDatabaseFullPath();
            CommonDatabaseFullPath = GetCommonDatabaseFullPath();

            this.MainWindow = new MainWindow();
            this.MainWindow.Show();
            // PreProcessing runs after Show, so the window is already visible when a false result
            // closes it.
            if(!((MainWindow)this.MainWindow).PreProcessing()){
                this.MainWindow.Close();
            }
        }

        /// <summary>
        /// スキャン結果を削除する.
        /// </summary>
        /// <param name="scanResultFilePath">スキャン結果ファイル</param>
        public static void DeleteScanResult(String scanResultFilePath)
        {
            Log.DebugFormat("DeleteScanResult({0})", scanResultFilePath);
            var scanResult = new ScanResult(scanResultFilePath);
            // When the result does not report that it exists, nothing is deleted and the result
            // file is left alone.
            if (scanResult.IsExist)
            {
                // The target folder comes from the first listed file, and every .jpg in that
                // folder is deleted, not only the files the result lists.
                String targetPath = Path.GetDirectoryName(scanResult.Files[0] ?? "");
                String targetExtension = ".jpg";

                // DeleteActualFiles does not catch errors, so a file that cannot be deleted throws
                // out of here and scanResult.Delete is not reached.
                DeleteActualFiles(targetPath, targetExtension);

                scanResult.Delete();
            }
        }

        /// <summary>
        /// スキャン画像を削除する.
        /// </summary>
        /// <param name="scanResultFilePath">スキャン結果ファイル</param>
        public static void DeleteScanImage(String scanResultFilePath)
        {
            Log.DebugFormat("DeleteScanResult({0})", scanResultFilePath);
            var scanResult = new ScanResult(scanResultFilePath);
            if (scanResult.IsExist)
            {
                String scanImagefilname = scanResult.Files[0] ?? "";
                String scanImageFilePath = scanImagefilname;
                String targetPath = Path.GetDirectoryName(scanImagefilname);

                // Unlike DeleteScanResult, this deletes only the listed files, one by one, so a
                // failure on one file is logged and the rest, and the result file itself, are
                // still removed.
                for (int i = 0; i < scanResult.FileCount; i++)
                {
                    //表面画像と裏面画像が存在する場合はそれぞれ削除する
                    try
                    {
                        // The path variable is assigned before the delete, so the error log names
                        // the file that failed.
                        scanImageFilePath = scanResult.Files[i] ?? "";
                        File.Delete(scanImageFilePath);
                    }
                    catch (Exception ioException)
                    {
                        PutErrLog("ファイルを削除できません。:" + scanImageFilePath);
                        PutErrLog(ioException.ToString());
                    }
                }
                scanResult.Delete();
            }
        }

        /// <summary>
        /// メインプロセスにデータを送る.
        /// </summary>
        /// <param name="scanResultFilePath">スキャン結果ファイル</param>
        private static void RedirectToMainProc(String scanResultFilePath)
        {
            Log.DebugFormat("RedirectToMainProc({0})",scanResultFilePath);
            PutOpeLog("アプリケーションがScanSnapマネージャーからスキャン結果の通知を受けました。{0}", scanResultFilePath);
            String windowName = "ApeosPlus Cards R Uploader MainWindow";
            // The window is found by its exact title, so the primary's main window must carry this
            // same title for forwarding to work.
            IntPtr winHandle = WinApi.FindWindow(null, windowName);
            if (winHandle != IntPtr.Zero)
            {
                // cbData is the byte count of the path in the system default code page plus one
                // for a terminating zero; an 8-byte path gives 9.
                int isize = Encoding.Default.GetByteCount(scanResultFilePath);
                WinApi.COPYDATASTRUCT_FOR_STRING dataStruct;
                dataStruct.dwData = 0;
                dataStruct.lpData = scanResultFilePath;
                dataStruct.cbData = isize + 1;

                // SendMessage is synchronous and returns only after the target window has
                // processed WM_COPYDATA, so the primary has received the path before this process
                // shuts down.
                WinApi.SendMessageForString(winHandle, WinApi.WM_COPYDATA, 0, ref dataStruct);
            } else {
                PutErrLog("起動済みの同一アプリケーションが見つかりません。");
            }
        }
        #endregion

        #region 性質(プロパティ)
        /// <summary>
        /// 指定されたパスの変数を展開した結果を返却する.
        /// </summary>
        /// <param name="path">変数を含むパス</param>
        /// <returns>変数展開されたパス</returns>
        public static string GetExpandPath(string path)
        {
            // Each token is replaced literally and case-sensitively, and unknown tokens are left
            // as written; "<ProgramData>\Logs" becomes the common application data folder followed
            // by "\Logs".
            return path
                .Replace("<CurDir>", Environment.CurrentDirectory)
                .Replace("<CurUserAppDataLocal>", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData))
                .Replace("<CurUserAppDataLocalTemp>", Path.GetTempPath())
                .Replace("<ProgramData>", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))
                .Replace("<MyPictures>",Environment.GetFolderPath(Environment.SpecialFolder.MyPictures))
                ;
        }
        #endregion

        #region 操作(メソッド)
        /// <summary>
        /// 指定されたパスのフォルダが存在しなければ作成する.
        /// </summary>
        /// <param name="path">フォルダのパス</param>
        /// <returns>指定ファイルが存在もしくは生成成功した場合：<c>true</c>、指定ファイルの生成に失敗した場合：<c>false</c></returns>
        private static bool CreateDirectoryIfNotExist(string path)
        {
            Log.DebugFormat("CreateDirectoryIfNotExist({0})",path);
            var isOK = true;
            // A failure is only logged and reported through the return value; the callers in this
            // class do not check that value and continue with the path.
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception e)
                {
                    PutErrLog("フォルダ({0})を作成できません。", path);
                    PutErrLog(e.ToString());
                    isOK = false;
                }
            }
            return isOK;
        }

        /// <summary>
        /// 設定されたログフォルダを返却する.<br/>
        /// 設定値の<c>LogBasePath</c>より取得
        /// </summary>
        /// <returns>ログフォルダのパス</returns>
        private static string GetLogBasePath()
        {
            // This does not create the folder or log anything, because it runs from the static
            // constructor before Log is assigned; CreateDirectoryIfNotExist would reach a null
            // logger there.
            return GetExpandPath(Settings.Default.LogBasePath);
        }

        /// <summary>
        /// アップロードデータフォルダを返却する.<br/>
        /// 設定値の<c>UploadDataPath</c>より取得
        /// </summary>
        /// <returns>アップロードデータフォルダのパス</returns>
        private static string GetUploadDataPath()
        {
            var result = GetExpandPath(Settings.Default.UploadDataPath);
            CreateDirectoryIfNotExist(result);
            return result;
        }

        #endregion
        #region 操作(メソッド)
        /// <summary>
        /// ローカルデータベースファイルの格納フォルダを返却する.<br/>
        /// 設定値の<c>DatabasePath</c>より取得
        /// </summary>
        /// <returns>ローカルデータベースファイルのパス</returns>
        private static String GetDatabasePath()
        {
            String result = GetExpandPath(Settings.Default.DatabasePath);
            CreateDirectoryIfNotExist(result);
            return result;
        }
        #endregion

        /// <summary>
        /// ローカルデータベースファイルのパスを返却する
        /// </summary>
        /// <returns>ローカルデータベースファイルのパス</returns>
        private static String GetDatabaseFullPath()
        {
            // The folder is created by GetDatabasePath before the file name from settings is
            // appended.
            return Path.Combine(GetDatabasePath(), Settings.Default.DatabaseName);
        }

        /// <summary>
        /// 共有データベースファイルの格納フォルダを返却する.<br/>
        /// 設定値の<c>CommonDatabasePath</c>より取得
        /// </summary>
        /// <returns>共有データベースファイルの格納フォルダのパス</returns>
        private static String GetCommonDatabasePath()
        {
            String result = GetExpandPath(Settings.Default.CommonDatabasePath);
            CreateDirectoryIfNotExist(result);
            return result;
        }

        /// <summary>
        /// 共有データベースファイルのパスを返却する
        /// </summary>
        /// <returns>共有データベースファイルのパス</returns>
        private static String GetCommonDatabaseFullPath()
        {
            // Combines the shared folder, created if missing, with the shared database file name
            // from settings.
            return Path.Combine(GetCommonDatabasePath(), Settings.Default.CommonDatabaseName);
        }
        #region 操作(メソッド)
        /// <summary>
        /// 操作ロガーに文字列を送信する.
        /// </summary>
        /// <param name="messageFormat">文字列フォーマット</param>
        /// <param name="args">文字列</param>
        public static void PutOpeLog(string messageFormat, params object[] args)
        {
            // messageFormat uses String.Format placeholders filled from args, and the entry is
            // written at Info level to the operation logger.
            OperationLogger.InfoFormat(messageFormat, args);
        }

        /// <summary>
        /// エラーロガーに文字列を送信する.
        /// </summary>
        /// <param name="messageFormat">文字列フォーマット</param>
        /// <param name="args">文字列</param>
        public static void PutErrLog(string messageFormat, params object[] args)
        {
            // Written at Error level to the error logger, using the same placeholder formatting as
            // PutOpeLog.
            ErrorLogger.ErrorFormat(messageFormat, args);
        }

        /// <summary>
        /// フォルダ内の指定した拡張子のファイル数を取得し返却する.
        /// </summary>
        /// <param name="targetPath">対象フォルダのパス</param>
        /// <param name="targetExtension">対象拡張子(ドット(.)始まり)</param>
        /// <returns>ファイル数</returns>
        public static int GetActualFileCount(String targetPath, String targetExtension)
        {
            Log.DebugFormat("GetActualFileCount({0},{1})",targetPath,targetExtension);
            int count = 0;
            DirectoryInfo di = new DirectoryInfo(targetPath);
            // A missing folder gives a count of zero instead of an error.
            if (di.Exists)
            {
                FileInfo[] fileInfos = di.GetFiles();
                foreach (FileInfo fi in fileInfos)
                {
                    // FileInfo.Extension includes the dot, so targetExtension must start with one,
                    // and the case-insensitive match counts ".JPG" as ".jpg"; only the top-level
                    // files of the folder are examined.
                    if (fi.Extension.Equals(targetExtension, StringComparison.CurrentCultureIgnoreCase))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// フォルダ内の指定した拡張子のファイルを削除する.
        /// </summary>
        /// <param name="targetPath">対象フォルダのパス</param>
        /// <param name="targetExtension">対象拡張子(ドット(.)始まり)</param>
        public static void DeleteActualFiles(String targetPath, String targetExtension)
        {
            Log.DebugFormat("DeleteActualFiles({0},{1})",targetPath,targetExtension);
            DirectoryInfo di = new DirectoryInfo(targetPath);
            // A missing folder is skipped silently.
            if (di.Exists)
            {
                FileInfo[] fileInfos = di.GetFiles();
                foreach (FileInfo fi in fileInfos)
                {
                    if (fi.Extension.Equals(targetExtension, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Deletion is not guarded, so a locked or read-only file throws and the
                        // remaining files are left in place.
                        fi.Delete();
                    }
                }
            }
        }
        #endregion

        #region 操作(メソッド)
        /// <summary>
        /// 設定されたスキャンイメージフォルダを作成し返却する.<br/>
        /// 設定値の<c>ScanImagePath</c>より取得
        /// </summary>
        /// <returns>スキャンイメージフォルダのパス</returns>
        private static String CreateScanImagePath()
        {
            // The expanded folder is created if missing and its path is returned.
            String result = GetExpandPath(Settings.Default.ScanImagePath);
            CreateDirectoryIfNotExist(result);
            return result;
        }
        #endregion
        #region 操作(メソッド)
        /// <summary>
        /// 起動時のアプリケーションフォルダを初期化する
        /// </summary>
        public static void InitAppPictureDir()
        {
            //画像フォルダを取得する
            String targetPath = GetExpandPath(Settings.Default.ScanImagePath);

            // Only top-level .jpg files are cleared; other files and subfolders in the scan image
            // folder remain.
            String targetExtension = ".jpg";

            //jpgファイルが残っている場合は削除
            if (GetActualFileCount(targetPath, targetExtension) > 0)
            {
                //あったら消す
                DeleteActualFiles(targetPath, targetExtension);
            }
        }
        #endregion
    }
}

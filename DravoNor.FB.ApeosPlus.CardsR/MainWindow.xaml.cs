/*
 * Runs a scan-and-upload workflow for business-card images. It signs in to a web API with stored
 * access and refresh tokens, then loads teams and members so the user can pick a card owner,
 * either from the lists or by touching a card on the reader. It starts scans through
 * ScannerManager and receives the result file path in a WM_COPYDATA message. MoveToSendPool moves
 * the images into the upload folder and records them as front/back pairs in SQLite, and
 * SendToSkyDesk uploads those rows. Background work runs on Task.Run, and every UI change goes
 * through DispatchUIThread; ScanView.CurrentStatus and the flags IsUploaded, IsCancelProcWaiting
 * and IsOpenUploadCompleteDlg decide which steps are allowed. Window_Loaded must run before
 * PreProcessing, which needs _webApi and a window handle for the message hook.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using DravoNor.FB.ApeosPlus.CardsR.Felica;
using DravoNor.FB.ApeosPlus.CardsR.Scanner;
using DravoNor.FB.ApeosPlus.CardsR.Win32;
using DravoNor.FB.ApeosPlus.CardsR.Database;
using DravoNor.FB.ApeosPlus.CardsR.Web;
using log4net;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region "プロパティ"

        /// <summary>
        /// Singleton assigned in SetUpFelicaManager, which runs after the web connection completes.
        /// Several handlers, such as ScanView_ChangeViewRequested, ScanView_ScanRequested and
        /// ResultWaitTimer_Tick, call StopMonitoring/StartMonitoring on this field directly, so
        /// they rely on that setup having run first.
        /// </summary>
        private FelicaManager _felicaManager;
        /// <summary>
        /// Created in SetUpScannerManager after the web connection completes;
        /// WindowCloseButton_Click checks it for null before releasing scanner control, because the
        /// user can close the window before it exists.
        /// </summary>
        private ScannerManager _scannerManager;
        /// <summary>
        /// Singleton obtained in Window_Loaded; PreProcessing and every request path call through
        /// it, so Window_Loaded has to run before any of them.
        /// </summary>
        private WebApi _webApi;

        /// <summary>
        /// Single readonly holder that ScanView_SetUploadOptions fills from the screen (owner id,
        /// language, share flag, tags, IsOldSrc); MoveToSendPool copies these fields into every
        /// UploadData row it inserts, so it is the snapshot of options in force when a scan is
        /// processed.
        /// </summary>
        private readonly UploadData _currentUploadOption;
        /// <summary>
        /// Owner display name captured with the options; it is written to each row's OwnerName, and
        /// SendToSkyDesk later uses it as the key when counting uploaded cards per owner.
        /// </summary>
        private string _currentOwnerName = "";

        /// <summary>
        /// Replaced as a whole by ReloadTeamAndMemberList from the team list response, then filled
        /// with member pages through SetMembers, AddTeamMemberAtId and SetIsAllMembersOfTeam. It is
        /// null until the first team list arrives, and the member handlers read it without a check.
        /// </summary>
        private Teams Teams;

        /// <summary>
        /// Set true in WndProc once a scan result is accepted for saving and upload, and reset in
        /// ScanView_ScanRequested. While true, scan cancel and app close are refused, ScanBeginWait
        /// no longer accepts a result, and ScannerManager_ScanThreadCompleted skips its fallback
        /// timer.
        /// </summary>
        private bool IsUploaded = false;
        /// <summary>
        /// Set by the cancel-scan button and reset when a new scan starts. When a result arrives
        /// while it is true, WndProc deletes the result instead of saving it, then clears the flag.
        /// </summary>
        private bool IsCancelProcWaiting = false;
        /// <summary>
        /// Set true by ShowUploadInfoDialog just before the upload-complete box opens, and cleared
        /// in SendToSkyDesk after that box closes. WndProc reads it to choose a different error
        /// text when a scan arrives while the box is still open.
        /// </summary>
        private bool IsOpenUploadCompleteDlg = false;

        /// <summary>
        /// Fallback timer for a scan result that never arrives. ScannerManager_ScanThreadCompleted
        /// starts it, and WndProc stops it as soon as WM_COPYDATA arrives. If it fires first, the
        /// view returns to ScanReady and card monitoring resumes.
        /// </summary>
        private readonly DispatcherTimer ResultWaitTimer;

        //認証情報
        private string AccessToken = "";
        /// <summary>
        /// In-memory copy of the refresh token. It is read from the common database, while the
        /// access token and its expiry live in the app database. Most web-calling handlers test
        /// whether it is empty to choose between showing the user-registration popup and showing a
        /// plain error.
        /// </summary>
        private string RefreshToken = "";
        /// <summary>
        /// Loaded in PreProcessing and blanked by DeleteToken; the expiry check does not read it,
        /// because CheckExpirationDate reads the stored ExpiresAt value from the database instead.
        /// </summary>
        private string ExpiresIn = "";
        /// <summary>
        /// Set from the login response in AdministratorEntryDialog_OnEntryClicked and persisted
        /// from there; CheckExpirationDate reads the database value rather than this field.
        /// </summary>
        private string ExpiresAt = "";
        /// <summary>
        /// Records which request to replay after proxy credentials are entered: 0 replays the
        /// registration click, 1 reruns PreProcessing, and -1 means nothing is pending.
        /// ResendHttpRequest reads it and resets it to -1.
        /// </summary>
        private int _RequestedAuthMethod = -1;

        /// <summary>
        /// Nesting counter for WaitBegin/WaitEnd, and the wait cursor shows while it is above zero.
        /// Example: ReloadTeamAndMemberList raises it to 1, ReloadAllTeamMember raises it to 2 and
        /// drops it back to 1, so the cursor stays until the outer WaitEnd brings it to 0.
        /// </summary>
        private int WaitNestLevel = 0;
        #endregion

        #region "コンストラクタ"

        /// <summary>
        /// Builds the XAML controls and the upload-option holder and prepares the fallback timer;
        /// nothing is started here, since the web connection, devices and hook are set up later by
        /// Window_Loaded and PreProcessing.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            _currentUploadOption = new UploadData();

            // The fifth TimeSpan argument is milliseconds, so a ScanResultWaitTimeout setting of
            // 5000 gives a 5-second wait. A DispatcherTimer raises Tick on the UI dispatcher, so
            // the Tick handler may update controls directly.
            ResultWaitTimer = new DispatcherTimer(DispatcherPriority.Normal)
            {
                Interval = new TimeSpan(0, 0, 0, 0, Properties.Settings.Default.ScanResultWaitTimeout)
            };
            ResultWaitTimer.Tick += ResultWaitTimer_Tick;
        }
        #endregion

        #region "ウインドウのイベント(MainWindow)"
        /// <summary>
        /// ウインドウのロード時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once the window has loaded. It takes the web API singleton, wires the event
            // handlers of the scan, resend and settings views, adds the IsOldSrc column to the
            // upload table, and shows the configured version in the header.
            Log.Debug("Window_Loaded()");
            //WebApi
            _webApi = WebApi.GetInstance();
            // Every failed web request the API reports is routed to WebApi_RequestFailed, which
            // shows it as an error dialog.
            _webApi.RequestFailed += new WebApi.RequestFailedEventHandler(WebApi_RequestFailed);

            SetUpScanView();
            SetUpReSendView();
            SetUpSettingsView();

            // OSSに対応する場合のトークンカラムの追加
            // CRIF_B_No.42 db.execute前にdb.checkTableColumnは実施
            using (SqlDataAccessor<UploadData> db = new SqlDataAccessor<UploadData>(App.DatabaseFullPath))
            {
                // Adds the column with a default of 0, so rows written before the column existed
                // read as 0. It must exist before MoveToSendPool inserts rows that carry IsOldSrc
                // and before SendToSkyDesk sends it.
                db.AddTableColomn("IsOldSrc", "INTEGER DEFAULT 0");
            }
            // The header uses the AppVersion setting; CheckVersion instead reports the executing
            // assembly's version to the server and falls back to this setting only if reading the
            // assembly fails.
            Header.Text = "Version " + Properties.Settings.Default.AppVersion;
        }

        /// <summary>
        /// WebRequestFailedイベントハンドラ
        /// </summary>
        private void WebApi_RequestFailed(object sender, WebRequestFailedEventArgs e)
        {
            // A 407 Proxy Authentication Required gets two extra resource lines about proxy
            // authentication joined under the base message. The joined text, or the base message
            // alone for other statuses, is then formatted with the numeric HTTP status as its {0}
            // argument.
            if (e != null && e.HttpStatus == HttpStatusCode.ProxyAuthenticationRequired)
            {
                string errMsg  = Properties.Resources.WebRequestFailedMessage;
                string errMsg1 = Properties.Resources.WebRequestFailedProxy01;
                string errMsg2 = Properties.Resources.WebRequestFailedProxy02;

                ShowErrorDialog(string.Format(errMsg + Environment.NewLine + errMsg1 + Environment.NewLine + errMsg2, e.HttpStatusInt), e.Exception);
            }
            else
            {
                string errMsg = Properties.Resources.WebRequestFailedMessage;
                ShowErrorDialog(string.Format(errMsg, e.HttpStatusInt), e.Exception);
            }
        }

        /// <summary>
        /// 初期処理
        /// アプリケーション起動後に一度だけ呼び出す
        /// </summary>
        /// <returns></returns>
        public bool PreProcessing()
        {
            // Must run once after the window has a handle. It points the web API at the database
            // holding proxy credentials, loads the tokens, sets the stage and TLS version, then
            // starts the version check and the auth check and installs the message hook.
            // CheckUploaderVersion and DoAuth are async void and return at their first await, so a
            // true result means only that setup started without throwing; failures inside their
            // tasks are not caught by this try.
            Log.Debug("PreProcessing()");

            try
            {
                // Proxy user name and password are saved to the app database by
                // ProxyEntryDialog_OnEntryClicked, so the web API needs this path before any
                // request goes out.
                _webApi.SetProxyDBPath(App.DatabaseFullPath);

                // 認証情報
                AccessToken = SystemData.GetAccessToken(App.DatabaseFullPath);
                ExpiresIn = SystemData.GetExpiresIn(App.DatabaseFullPath);

                // The refresh token is read from the common database, while the other token values
                // come from the app database; SettingsView_ChangeViewRequested and DeleteToken use
                // the same split.
                RefreshToken = SystemData.GetRefreshToken(App.CommonDatabaseFullPath);

                // ステージ情報の準備
                _webApi.SetStage(Properties.Settings.Default.Stage);
                // Only the exact strings "Tls1.1" and "Tls1.2" change the protocol; any other
                // value leaves the process default. ServicePointManager.SecurityProtocol is
                // process-wide, so the choice applies to every later web request.
                if (Properties.Settings.Default.SecurityProtocol == "Tls1.1")
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11;
                }
                else if (Properties.Settings.Default.SecurityProtocol == "Tls1.2")
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }
                // バージョンチェック
                CheckUploaderVersion();

                // 認証
                DoAuth();

                // CRIF_V5.0 Csharp8.0
                // ウィンドウメッセージのフック
                HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                // Proxy認証後にPreProcessingが再実行されても、フックは1つだけにする
                source.RemoveHook(new HwndSourceHook(this.WndProc));
                // The hook needs the window's handle, so this only works once the window has been
                // shown. RemoveHook can find the hook added by an earlier run because two
                // delegates for the same instance method on the same object compare equal.
                source.AddHook(new HwndSourceHook(this.WndProc));

                return true;
            }
            catch (Exception ex)
            {
                // エラーが発生したら初期処理をキャンセル
                //アプリケーションを終了します。
                ShowErrorDialog("問題が発生したためアプリケーションを終了します。", ex);
                // False tells the caller that startup failed, after the user has been told the
                // application will end.
                return false;
            }
        }

        /// <summary>
        /// 名刺表示画面の初期処理
        /// </summary>
        private void SetUpScanView()
        {
            // Subscribes every ScanView event before calling PageInitialize, so anything the view
            // raises from that call onward already reaches these handlers.
            Log.Debug("SetUpScanView()");

            // 名刺表示画面のイベント取得
            ScanView.WebConnected += ScanView_WebConnected;
            ScanView.SyncRequested += ScanView_SyncRequested;
            ScanView.ScanRequested += ScanView_ScanRequested;
            ScanView.CancelScanRequested += ScanView_CancelScanRequested;
            ScanView.FindRequested += ScanView_FindRequested;
            ScanView.FindClearRequested += ScanView_FindClearRequested;
            ScanView.ChangeViewRequested += ScanView_ChangeViewRequested;
            ScanView.TeamSelectChanged += ScanView_TeamSelectChanged;
            ScanView.MemberSelectChanged += ScanView_MemberSelectChanged;
            ScanView.ScrolledToMemberListBottom += ScanView_ScrolledToMemberListBottom;
            ScanView.PageInitialize();
        }

        /// <summary>
        /// 名刺画面のWeb接続完了時(NW接続が成功した場合)の処理
        /// </summary>
        private void ScanView_WebConnected(object sender, EventArgs e)
        {
            // webAPIからデータを取得
            Task.Run(delegate
            {
                // チームとメンバー一覧の取得
                ReloadTeamAndMemberList();

                // スキャナー選択状態にする
                ChangeStateScanView(ScanView.ViewStatus.OwnerSelectWait);

                // Felicaドライバー取得
                SetUpFelicaManager();

                // スキャナドライバー取得
                SetUpScannerManager();

                // 未送信データの確認
                if (HasUploadPending())
                {
                    // Runs inside the background task started when the web connection succeeds. By
                    // this point the team list has loaded on the UI thread
                    // (ReloadTeamAndMemberList waits for the dispatcher), the view is in
                    // OwnerSelectWait and both device managers exist; the notice appears only if
                    // rows matching the retry filter remain in the upload database.
                    ShowInfoDialog(Properties.Resources.UploadPendingExistsMessage);
                }
            });
        }

        /// <summary>
        /// 名刺表示画面のTeam選択変更時の処理(onSelect:チーム一覧の行ダブルクリック時に発生)
        /// </summary>
        private void ScanView_TeamSelectChanged(object sender, TeamListSelectChangeEventArgs e)
        {
            // With the MemberReadCache setting on, members come from the Teams cache that
            // ReloadAllTeamMember filled, and no request is made. With it off, the first page for
            // the chosen team is fetched from the API. Either way the owner is cleared, because a
            // different list is now shown.
            App.PutOpeLog("チーム一覧で「{0}({1})」が選択されました。", e.Name, e.Id);

            if (Properties.Settings.Default.MemberReadCache)
            {
                // 選択されたチームに属するメンバー情報を取得して入れる
                Team team = Teams.FindAtId(e.Id);
                ScanView.SetMembers(team.Members);

                // オーナーはリセットする
                ScanView.UpdateOwnerInfo(null, 0);
            }
            else
            {
                // Fetches page one (up to 50 members) for the selected team and search word; that
                // method also resets the owner.
                ReloadCurrentTeamMember();
            }
        }
        /// <summary>
        /// 名刺表示画面のMember選択変更時の処理(メンバー一覧の行ダブルクリック時に発生)
        /// </summary>
        private void ScanView_MemberSelectChanged(object sender, MemberListSelectChangeEventArgs e)
        {
            // Choosing a member makes them the card owner. A non-zero CurrentOwnerId is what
            // ScanView_ScanRequested and MoveToSendPool later require before a scan is accepted.
            App.PutOpeLog("メンバー一覧で「{0}({1})」が選択されました。", e.Name, e.Id);
            ScanView.UpdateOwnerInfo(e.Name, e.Id);
        }
        /// <summary>
        /// メンバー一覧のスクロールが一番下に到達した際に呼び出される
        /// </summary>
        private void ScanView_ScrolledToMemberListBottom(object sender)
        {
            // Scrolling to the end of the member list asks for the next page of up to 50 members,
            // unless the team is already fully loaded.
            ReloadAdditionsCurrentTeamMember();
        }

        /// <summary>
        /// 名刺表示画面の現在選択されているチームと絞込み条件からのメンバー一覧を取得する
        /// </summary>
        private void ReloadCurrentTeamMember()
        {
            // Loads page one (StartIndex 0, LimitCount 50) of the current team's members, filtered
            // by the search word. It refreshes the access token first, then updates the Teams
            // cache and replaces the shown list.
            try
            {
                // WaitBegin sits inside the try so that the WaitEnd in finally balances it on
                // every early return below.
                WaitBegin();
                long teamId = ScanView.CurrentTeamId;
                MembersRequest mr = new MembersRequest
                {
                    TeamId = teamId,
                    SearchText = ScanView.CurrentFindWord,
                    LimitCount = 50,
                    StartIndex = 0
                };

                // If the token cannot be refreshed and no refresh token remains, the user must
                // register again, so the view status is reset and the registration popup is shown.
                // If a refresh token still exists, only the error text is shown and the view is
                // left as it is.
                if (!ReacquireAccessToken(out string errMsg))
                {
                    if (string.IsNullOrEmpty(RefreshToken))
                    {
                        ScanView.InitScanViewStatus();
                        ShowAdminEntryDialog(errMsg);
                        return;
                    }
                    else
                    {
                        ShowErrorDialog(errMsg, null);
                        return;
                    }
                }

                MembersResponse res = _webApi.GetOneTimeMemberList(mr);
                // A 401 here means the server rejected the token even after the refresh step, so
                // the user is sent back to registration.
                if (res.HttpStatusCode == HttpStatusCode.Unauthorized)
                {
                    ScanView.InitScanViewStatus();
                    ShowAdminEntryDialog(Properties.Resources.AdminEntryErrorMessage12);
                    return;
                }
                // Other non-OK responses return early and leave both the cache and the shown list
                // unchanged.
                if (!res.HttpStatusIsOk)
                {
                    return;
                }

                // 50よりも少ないメンバーが返却された場合には全件取得済みと判断
                if (res.Members != null && res.Members.Count < 50)
                {
                    // The page size of 50 marks the end of the list: 37 members returned means
                    // everything is loaded, while exactly 50 means more may follow, so
                    // isAllMembers stays false and scrolling to the bottom fetches the next page.
                    // A null list also counts as not complete.
                    Teams.SetIsAllMembersOfTeam(teamId, true);
                    Teams.SetMembers(res.Members);
                }
                else
                {
                    Teams.SetIsAllMembersOfTeam(teamId, false);
                    Teams.SetMembers(res.Members);
                }
                // The shown list is replaced with this page and the owner is then cleared, so a
                // selection from the previous list does not stay as owner.
                ScanView.SetMembers(res.Members);

                // オーナーはリセットする
                ScanView.UpdateOwnerInfo(null, 0);
            }
            finally
            {
                WaitEnd();
            }
        }

        /// <summary>
        /// 名刺表示画面の現在選択されているチームと絞込み条件から、メンバー一覧の追加分を取得する
        /// </summary>
        private void ReloadAdditionsCurrentTeamMember()
        {
            // Fetches the next page for the current team and appends it to both the cache and the
            // view. It does nothing if the team is not in the cache or the cache already holds
            // every member.
            try
            {
                WaitBegin();
                long teamId = ScanView.CurrentTeamId;
                Team team = Teams.FindAtId(teamId);

                // 存在しない場合(稀に発生する、原因調査中)は何もしない
                if (team == null)
                {
                    // FindAtId can return null here, for example when Teams was reloaded and no
                    // longer holds the selected id, so the handler stops rather than dereference
                    // it.
                    return;
                }

                // Once a page came back with fewer than 50 members, no more requests are sent for
                // this team.
                if (team.isAllMembers)
                {
                    return;
                }

                // すでに保持しているメンバー数を取得
                int startIndex = team.Members.Count;

                // The offset equals the number of members already cached: with 100 held, this asks
                // for up to 50 members starting at index 100.
                MembersRequest mr = new MembersRequest
                {
                    TeamId = this.ScanView.CurrentTeamId,
                    SearchText = this.ScanView.CurrentFindWord,
                    LimitCount = 50,
                    StartIndex = startIndex
                };

                if (!ReacquireAccessToken(out string errMsg))
                {
                    if (string.IsNullOrEmpty(RefreshToken))
                    {
                        ScanView.InitScanViewStatus();
                        ShowAdminEntryDialog(errMsg);
                        return;
                    }
                    else
                    {
                        ShowErrorDialog(errMsg, null);
                        return;
                    }
                }

                MembersResponse res = _webApi.GetOneTimeMemberList(mr);
                if (res.HttpStatusCode == HttpStatusCode.Unauthorized)
                {
                    ScanView.InitScanViewStatus();
                    ShowAdminEntryDialog(Properties.Resources.AdminEntryErrorMessage12);
                    return;
                }
                // Non-OK responses other than 401 are not checked separately; only a non-null
                // Members list changes the cache or the view.
                if (res.Members != null)
                {
                    // 50よりも少ないメンバーが返却された場合には全件取得済みと判断
                    if (res.Members.Count < 50)
                    {
                        // Same end-of-list rule as the first page: fewer than 50 returned means
                        // this team is now complete, and 50 means another page may follow.
                        this.Teams.SetIsAllMembersOfTeam(teamId, true);
                    }
                    else
                    {
                        this.Teams.SetIsAllMembersOfTeam(teamId, false);
                    }

                    // 取得したメンバー一覧をTeams.Memberに追加する
                    Teams.AddTeamMemberAtId(teamId, res.Members);

                    // Appends to the shown list instead of replacing it, so the current owner
                    // selection is kept.
                    ScanView.AddMembers(res.Members);
                }
            }
            finally
            {
                WaitEnd();
            }
        }

        /// <summary>
        /// 名刺表示画面の取得しているチームすべてに対して、絞込み条件からのメンバー一覧の再取得を行う
        /// </summary>
        private void ReloadAllTeamMember()
        {
            // Refetches page one of every cached team using the current search word; the
            // cache-based member display and search rely on this. Each request refreshes the token
            // first, and any failure returns at once, so teams after the failing one keep their
            // previous members.
            try
            {
                WaitBegin();
                foreach (Team team in Teams)
                {
                    long teamId = team.Id;
                    MembersRequest mr = new MembersRequest()
                    {
                        TeamId = teamId,
                        SearchText = this.ScanView.CurrentFindWord,
                        LimitCount = 50,
                        StartIndex = 0
                    };

                    if (!ReacquireAccessToken(out string errMsg))
                    {
                        if (string.IsNullOrEmpty(RefreshToken))
                        {
                            ScanView.InitScanViewStatus();
                            ShowAdminEntryDialog(errMsg);
                            return;
                        }
                        else
                        {
                            ShowErrorDialog(errMsg, null);
                            return;
                        }
                    }

                    MembersResponse res = _webApi.GetOneTimeMemberList(mr);
                    if (res.HttpStatusCode == HttpStatusCode.Unauthorized)
                    {
                        ScanView.InitScanViewStatus();
                        ShowAdminEntryDialog(Properties.Resources.AdminEntryErrorMessage12);
                        return;
                    }
                    if (!res.HttpStatusIsOk)
                    {
                        return;
                    }

                    // 50よりも少ないメンバーが返却された場合には全件取得済みと判断
                    if (res.Members != null && res.Members.Count < 50)
                    {
                        // Same 50-member rule as in ReloadCurrentTeamMember; the page is stored
                        // straight on the team object that is being iterated.
                        this.Teams.SetIsAllMembersOfTeam(teamId, true);
                    }
                    else
                    {
                        this.Teams.SetIsAllMembersOfTeam(teamId, false);
                    }
                    team.SetMembers(res.Members);
                }
            }
            finally
            {
                WaitEnd();
            }
        }

        #endregion "ウインドウのイベント(MainWindow)"

        #region "ウインドウのイベント(ReSendView)"

        /// <summary>
        /// 再送信画面の初期処理
        /// </summary>
        private void SetUpReSendView()
        {
            Log.Debug("SetUpReSendView()");

            ReSendView.ChangeViewRequested += ReSendView_ChangeViewRequested;
            ReSendView.ReSendRequested += ReSendView_ReSendRequested;
            ReSendView.DeleteRequested += ReSendView_DeleteRequested;
        }

        /// <summary>
        /// 「未送信一覧」ボタンが押された時の処理
        /// </summary>
        private void ScanView_ChangeViewRequested(object sender, EventArgs e)
        {
            // Card monitoring stops while the pending-upload list is shown, so a card touch cannot
            // change the owner behind it; ReSendView_ChangeViewRequested starts it again. The list
            // is reloaded from the database every time the view opens.
            Log.Debug("ScanView_ChangeViewRequested()");
            App.PutOpeLog("[未送信一覧]ボタンがクリックされました。");
            _felicaManager.StopMonitoring();
            ScanView.Visibility = Visibility.Hidden;
            ReSendView.Visibility = Visibility.Visible;
            UpdateReSendView();
        }

        /// <summary>
        /// 未送信アップロード画面の「戻る」ボタンが押された時の処理
        /// </summary>
        private void ReSendView_ChangeViewRequested(object sender, EventArgs e)
        {
            // Returns to the scan view and resumes card monitoring that was stopped when the list
            // opened.
            Log.Debug("ReSendView_ChangeViewRequested()");
            App.PutOpeLog("[戻る]ボタンがクリックされました。");
            ReSendView.Visibility = Visibility.Hidden;
            ScanView.Visibility = Visibility.Visible;
            _felicaManager.StartMonitoring();
        }

        /// <summary>
        /// 未送信データの再取得
        /// </summary>
        private void UpdateReSendView()
        {
            // Reads every row matching the SetCustomWhereForRetryUploadWithNowUploading filter;
            // the database connection is disposed before Refresh, so the view works only with the
            // returned list.
            Log.Debug("UpdateReSendView()");

            List<UploadData> recs = null;
            using (SqlDataAccessor<UploadData> db = new SqlDataAccessor<UploadData>(App.DatabaseFullPath))
            {
                UploadData searchObj = new UploadData();
                searchObj.SetCustomWhereForRetryUploadWithNowUploading();
                recs = db.Select(searchObj);
            }

            ReSendView.Refresh(recs);
        }
        #endregion

        #region "ウインドウのイベント(Scanner)"
        /// <summary>
        /// Felicaマネージャ初期化
        /// </summary>
        private void SetUpFelicaManager()
        {
            // Subscribes this window to the singleton's reader and card events, sets the polling
            // term from settings and starts monitoring. It is called from the background task of
            // ScanView_WebConnected, so the handlers below dispatch any UI work.
            Log.Debug("SetUpFelicaManager()");

            // Felica設定
            _felicaManager = FelicaManager.GetInstance();
            _felicaManager.ServiceOpenSucceeded += FelicaManager_ServiceOpenSucceeded;
            _felicaManager.ServiceOpenFailed += FelicaManager_ServiceOpenFailed;
            _felicaManager.ServiceClosed += FelicaManager_ServiceClosed;
            _felicaManager.ReaderDetected += FelicaManager_ReaderDetected;
            _felicaManager.ReaderNotFound += FelicaManager_ReaderNotFound;
            _felicaManager.StatusChanged += FelicaManager_StatusChanged;
            _felicaManager.CardReadFailed += FelicaManager_CardReadFailed;
            // MonitoringTerm is set before StartMonitoring so that the first monitoring cycle
            // already uses the configured value.
            _felicaManager.MonitoringTerm = Properties.Settings.Default.FelicaMonitoringTerm;
            _felicaManager.StartMonitoring();
        }

        /// <summary>
        /// Scannerマネージャ初期化
        /// </summary>
        private void SetUpScannerManager()
        {
            // Creates the scanner manager with the configured application key, then attaches every
            // handler before Connect. That way failures raised during Connect, such as the scanner
            // application not being installed or failing to launch or connect, reach their error
            // dialogs. The double-sided scan mode is set after Connect.
            Log.Debug("SetUpScannerManager()");

            //Scanner設定
            _scannerManager = new ScannerManager(Properties.Settings.Default.ScanSnapAppKey);
            _scannerManager.ApplicationNotInstalled += ScannerManager_ApplicationNotInstalled;
            _scannerManager.ApplicationLaunchFailed += ScannerManager_ApplicationLaunchFailed;
            _scannerManager.ApplicationConnectFailed += ScannerManager_ApplicationConnectFailed;
            _scannerManager.ControlReserved += ScannerManager_ControlReserved;
            _scannerManager.ControlReserveFailed += ScannerManager_ControlReserveFailed;
            _scannerManager.ScanSucceeded += ScannerManager_ScanSucceeded;
            _scannerManager.ScanFailed += ScannerManager_ScanFailed;
            _scannerManager.ControlReleased += ScannerManager_ControlReleased;
            _scannerManager.ControlReleaseFailed += ScannerManager_ControlReleaseFailed;
            _scannerManager.ScanThreadCompleted += ScannerManager_ScanThreadCompleted;
            _scannerManager.Connect();

            //スキャンモードの設定
            _scannerManager.IsBothSideScan = Properties.Settings.Default.IsBothSideScan;
        }

        #endregion

        #region "ウインドウのイベント(Settings)"

        /// <summary>
        /// 設定画面の初期処理
        /// </summary>
        private void SetUpSettingsView()
        {
            Log.Debug("SetUpSettingsView()");

            // AppSettingsDialog
            SettingsView.ChangeViewRequested += SettingsView_ChangeViewRequested;
            SettingsView.DeleteAuthTokenRequested += SettingsView_DeleteAuthTokenRequested;
        }

        /// <summary>
        /// [設定]ボタンの押下処理
        /// </summary>
        private void AppSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Refuses to open settings while the scanner is scanning or while either view is
            // uploading. Otherwise it stops card monitoring, hides the scan and resend views and
            // every popup, and then shows and refreshes the settings view.
            Log.Debug("AppSettingsButton_Click()");
            App.PutOpeLog("[設定]ボタンがクリックされました。");

            if (ScanView.CurrentStatus == ScanView.ViewStatus.ScanEndWait)
            {
                App.PutOpeLog("スキャン中のため設定画面への遷移をキャンセルしました。");
                return;
            }

            if (ScanView.CurrentStatus == ScanView.ViewStatus.UploadEndWait ||
                ScanView.CurrentStatus == ScanView.ViewStatus.UploadBeginWait ||
                ReSendView.CurrentStatus == ReSendView.ViewStatus.UploadEndWait)
            {
                App.PutOpeLog("アップロード中のため設定画面への遷移をキャンセルしました。");
                return;
            }

            // Felicaの読み取りを停止する
            _felicaManager = FelicaManager.GetInstance();
            _felicaManager.StopMonitoring();

            ScanView.Visibility = Visibility.Hidden;
            ReSendView.Visibility = Visibility.Hidden;

            // Click handlers run on the UI thread, so DispatchUIThread runs this block at once;
            // hiding the popups clears any auth or wait popup that would otherwise stay behind the
            // settings view.
            DispatchUIThread(delegate
            {
                // Authが発生時に、処理が残らないように非表示にする
                AdministratorEntryPopup.Visibility = Visibility.Hidden;
                CardIdEntryPopup.Visibility = Visibility.Hidden;
                WaitPleasePopup.Visibility = Visibility.Hidden;
                ProxyEntryPopup.Visibility = Visibility.Hidden;
            });
            SettingsView.Visibility = Visibility.Visible;
            SettingsView.Refresh();

        }

        /// <summary>
        /// 設定画面の「戻る」ボタンが押された時の処理
        /// </summary>
        private void SettingsView_ChangeViewRequested(object sender, EventArgs e)
        {
            // Decides what to do from the refresh token stored in the common database rather than
            // the in-memory field, because the settings view may have cleared it. If it is empty,
            // the scan view is reset and DoAuth runs again; DoAuth shows the registration popup
            // when the field is empty too.
            Log.Debug("SettingsView_ChangeViewRequested()");
            App.PutOpeLog("設定画面の[戻る]ボタンがクリックされました。");

            SettingsView.Visibility = Visibility.Hidden;
            ReSendView.Visibility = Visibility.Hidden;
            ScanView.Visibility = Visibility.Visible;

            // RefreshToken情報がなかったら、認証情報を消して、利用者登録ポップアップを表示する
            if (string.IsNullOrEmpty(SystemData.GetRefreshToken(App.CommonDatabaseFullPath)))
            {
                ScanView.InitScanViewStatus();
                // Clearing the in-memory access token means the next web calls cannot reuse the
                // token from before the settings change.
                AccessToken = "";
                DoAuth();
                return;
            }
            // Felicaの読み取りを再開する
            _felicaManager = FelicaManager.GetInstance();
            // Card monitoring resumes only on the branch where a refresh token still exists; the
            // registration branch above returns without resuming it.
            _felicaManager.StartMonitoring();
        }

        /// <summary>
        /// 設定画面の認証情報クリア
        /// </summary>
        private void SettingsView_DeleteAuthTokenRequested(object sender, EventArgs e)
        {
            // Blanks the tokens in both databases and in memory through DeleteOAuthToken, then
            // refreshes the settings view so it shows the cleared state.
            Log.Debug("SettingsView_DeleteAuthTokenRequested()");
            App.PutOpeLog("利用者情報のクリアします");
            DeleteOAuthToken();

        }

        #endregion "ウインドウのイベント(Settings)"

        #region "ウインドウのイベント(Public)"
        /// <summary>
        /// ウインドウメッセージのフック
        /// CRIF_V5.0 Csharp8.0
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only WM_COPYDATA is handled; its payload is the path of the scan result file. Every
            // path returns IntPtr.Zero, and handled is set true only when an exception is caught.
            // Saving and uploading run on a background task, so the message loop is not held up by
            // the network.
            if (msg == WinApi.WM_COPYDATA)
            {
                // The fallback timer stops first so that its Tick cannot reset the view to
                // ScanReady while this result is being processed.
                ResultWaitTimer.Stop();
                try
                {
                    // スキャン結果ファイルパスの取得
                    var info = (WinApi.COPYDATASTRUCT_FOR_STRING)Marshal.PtrToStructure(lParam, typeof(WinApi.COPYDATASTRUCT_FOR_STRING));

                    // JPEG画像のパス
                    string scanResultFilePath = info.lpData;
                    // Cancel path: the result is removed through DeleteScanResult rather than
                    // saved; the view passes through CancelEndWait and ends at ScanReady, and the
                    // flag is cleared for the next scan.
                    if (IsCancelProcWaiting)
                    {
                        ChangeStateScanView(ScanView.ViewStatus.CancelEndWait);

                        // スキャン中止処理要求時はDBに保存せず、スキャン結果を削除する
                        App.DeleteScanResult(scanResultFilePath);

                        IsCancelProcWaiting = false;
                        ChangeStateScanView(ScanView.ViewStatus.ScanReady);
                    }
                    else
                    {
                        //■CRIF_V5.0_No.20、22
                        //スキャン要求時に所有者を選択中であることを確認してください
                        if (ScanView.CurrentStatus == ScanView.ViewStatus.OwnerSelectWait)
                        {
                            //「名刺のアップロードに失敗しました。再度スキャン操作をしてください。」と表示して終了
                            ShowErrorDialog(Properties.Resources.OwnerNotScannnigMessage, null);
                            // Rows need an owner id, so with no owner selected the image is
                            // deleted instead of queued and the view stays in OwnerSelectWait.
                            App.PutOpeLog("所有者が未選択のためスキャン要求を取り消しました。");
                            App.DeleteScanImage(scanResultFilePath);
                            return IntPtr.Zero;
                        }

                        // これ以降、スキャン開始要求を行えない状態であるにも関わらずスキャン要求が来ていたら終了する
                        if (!IsEnableScanStatus())
                        {
                            // IsEnableScanStatus rejected the result. The message names the
                            // current status, and a separate text is used when the upload-complete
                            // box is still open; either way the image is deleted.
                            string errMsg = string.Format(Properties.Resources.ApplicationProcessingScanningErrorMessage, ScanView.CurrentStatus);
                            if (IsOpenUploadCompleteDlg)
                            {
                                errMsg = string.Format(Properties.Resources.ApplicationNotCloseUploadDlgScanningErrorMessage, ScanView.CurrentStatus);
                                App.PutOpeLog("アップロード完了のポップアップが表示された状態でスキャンが実施されたため処理を終了します。ステータス(" + ScanView.CurrentStatus.ToString() + ")");
                            }
                            else
                            {
                                App.PutOpeLog("処理中にスキャンが行われたため、スキャンされた画像を削除し処理を終了します。ステータス(" + ScanView.CurrentStatus.ToString() + ")");
                            }
                            ShowErrorDialog(errMsg, null);
                            App.DeleteScanImage(scanResultFilePath);
                            return IntPtr.Zero;
                        }

                        // Marked before the background task starts, so that cancel and close
                        // requests made during saving and upload are refused and
                        // ScannerManager_ScanThreadCompleted does not start the fallback timer.
                        IsUploaded = true;

                        // ここで非同期処理に切り替え
                        // UI処理が待たされないように
                        Task.Run(() =>
                        {
                            // DB登録中はスキャンを無効に
                            ShowWaitPlease();

                            // DB登録中はFelicaの読み取りをやめる
                            _felicaManager.StopMonitoring();

                            // スキャン結果ファイルの処理を開始
                            ChangeStateScanView(ScanView.ViewStatus.UploadBeginWait);
                            // MoveToSendPool returns true only when the images were moved and
                            // their rows inserted; then the view switches to UploadEndWait and
                            // SendToSkyDesk uploads the first-time rows. A false result sends the
                            // view back to ScanReady. Card monitoring restarts and the wait popup
                            // hides on both paths.
                            if (MoveToSendPool(scanResultFilePath))
                            {

                                // アップロード中は画面遷移を無効にする
                                ChangeStateScanView(ScanView.ViewStatus.UploadEndWait);

                                // アップロード
                                SendToSkyDesk();
                            }
                            else
                            {
                                //■CRIF_V5.0_No.20、22
                                //所有者情報なしでスキャン要求が来ていた場合はDBに未保存状態なのでここに入る
                                ChangeStateScanView(ScanView.ViewStatus.ScanReady);
                            }

                            //Felicaの読み取りを再開
                            _felicaManager.StartMonitoring();

                            // DB登録が完了したら画面を再表示
                            // 次スキャンが可能に
                            HideWaitPlease();
                        });
                    }
                }
                catch (Exception)
                {
                    // Catches failures raised while reading the message and checking state, not
                    // those inside the background task; the view is returned to ScanReady and the
                    // wait popup hidden so the user can scan again.
                    ChangeStateScanView(ScanView.ViewStatus.ScanReady);
                    HideWaitPlease();
                    handled = true;
                }
            }

            return IntPtr.Zero;
        }
        /// <summary>
        /// スキャン要求発行を受け付けることが出来る画面状況であればTrueを返す
        /// </summary>
        private bool IsEnableScanStatus()
        {
            // Starts from true, so any status not listed below accepts the result. WebConnecting,
            // WebDataLoading, OwnerSelectWait, UploadEndWait, CancelBeginWait and CancelEndWait
            // reject it. A resend upload in progress overrides every case.
            bool flg = true;

            switch (ScanView.CurrentStatus)
            {
                case ScanView.ViewStatus.WebConnecting: // WebAPIに接続中
                    flg = false;
                    break;
                case ScanView.ViewStatus.WebDataLoading: // WebAPIからデータの取得中
                    flg = false;
                    break;
                case ScanView.ViewStatus.OwnerSelectWait: // データ取得完了 所有者待ち状態
                    flg = false;
                    break;
                case ScanView.ViewStatus.ScanReady:  // スキャン待機中
                    flg = true;
                    break;
                case ScanView.ViewStatus.ScanBeginWait:  // スキャンボタンを押してから、スキャンが開始されるまで
                    // ScanBeginWait accepts a result only if none has been accepted since the scan
                    // button was pressed, so one press cannot queue a second result.
                    if (!IsUploaded)
                    {
                        flg = true;
                    }
                    else
                    {
                        flg = false;
                    }
                    break;
                case ScanView.ViewStatus.ScanEndWait:    // スキャナでスキャン中
                    flg = true;
                    break;
                case ScanView.ViewStatus.UploadBeginWait:    // スキャンが終了しアップロード開始までの時間
                    flg = true;
                    break;
                case ScanView.ViewStatus.UploadEndWait:  // アップロード中
                    flg = false;
                    break;
                case ScanView.ViewStatus.CancelBeginWait:    // スキャン中指令をしてからスキャン中指令が完了するまで
                    flg = false;
                    break;
                case ScanView.ViewStatus.CancelEndWait:  // CARISMAEXからのスキャン結果ファイルの処理中
                    flg = false;
                    break;
                case ScanView.ViewStatus.ResultWait: // CARISMAEXからのスキャン中止指令完了の処理中
                    flg = true;
                    break;
            }

            // 未送信一覧がアップロード中はスキャンを受け付けない
            if (ReSendView.CurrentStatus == ReSendView.ViewStatus.UploadEndWait)
            {
                App.PutOpeLog("未送信画像の処理中にスキャンが行われたため、スキャンされた画像を削除し処理を終了します。ステータス(" + ReSendView.CurrentStatus.ToString() + ")");
                // While the pending-upload list is uploading, any scan result is refused whatever
                // the scan view status, and the refusal is logged with the resend status.
                flg = false;
            }

            return flg;
        }

        /// <summary>
        /// UIスレッドに処理を追加するモノ
        /// Call
        /// System.Threading.Tasks.Task.Run(() =>
        /// {
        ///     DispatchUIThread(delegate
        ///     {
        ///         UI処理;
        ///     });
        /// };
        /// </summary>
        /// <param name="action"></param>
        private void DispatchUIThread(Action action)
        {
            // UIスレッドからアクセスされていなければ
            if (!CheckAccess())
            {
                // UIスレッドに処理追加
                Dispatcher.Invoke(action);
            }
            else
            {
                // そのままAction実施
                action();
            }
        }

        /// <summary>
        /// UIスレッドに処理を追加するモノ
        /// 処理終了まで待たなければならない処理系 - 復帰値ありタイプ
        /// Call
        /// bool result = System.Threading.Tasks.Task.Run(() =>
        /// {
        ///     bool resultDispatchUIThread = DispatchUIThread(delegate
        ///     {
        ///         bool resultLocal;
        ///         resultLocal =UI処理;
        ///         return true;
        ///     });
        ///     return resultDispatchUIThread;
        /// };
        /// </summary>
        /// <param name="func"></param>
        private bool DispatchUIThread(Func<bool> func)
        {
            // UIスレッドからアクセスされていなければ
            if (!CheckAccess())
            {
                // UIスレッドに処理追加
                return Dispatcher.Invoke(func);
            }
            else
            {
                // そのままAction実施
                return func();
            }
        }
        #endregion

        #region "System Button Event"

        /// <summary>
        /// 終了ボタンの処理
        /// </summary>
        private void WindowCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The whole check runs through DispatchUIThread and so runs inline on the UI thread.
            // While scanning, the user must confirm; even then closing is refused if a result has
            // already been accepted. Any upload in progress refuses outright. Otherwise scanner
            // control is released, if a manager exists, before the window closes.
            Log.Debug("WindowCloseButton_Click()");
            DispatchUIThread(delegate
            {
                App.PutOpeLog("[終了]ボタンがクリックされました。");

                if (ScanView.CurrentStatus == ScanView.ViewStatus.ScanEndWait)
                {
                    if (!ShowConfirmDialog(Properties.Resources.CancelScanConfirmationMessageWhenAppClose))
                    {
                        App.PutOpeLog("スキャン中のため終了要求をキャンセルしました。");
                        return;
                    }
                    // IsUploaded is checked after the confirmation because a result can arrive
                    // while the confirm box is open.
                    if (IsUploaded)
                    {
                        ShowErrorDialog(Properties.Resources.CancelScanCancelledMessageWhenAppClose, null);
                        return;
                    }
                }

                if (ScanView.CurrentStatus == ScanView.ViewStatus.UploadEndWait ||
                    ScanView.CurrentStatus == ScanView.ViewStatus.UploadBeginWait ||
                    ReSendView.CurrentStatus == ReSendView.ViewStatus.UploadEndWait)
                {
                    ShowErrorDialog(Properties.Resources.ApplicationExitErrorMessage, null);
                    App.PutOpeLog("アップロード中のため終了要求がキャンセルされました。");
                    return;
                }

                if (_scannerManager != null)
                {
                    // Releases scanner control before Close, with true as the argument; this is
                    // skipped when the scanner manager was never created.
                    _scannerManager.ReleaseControl(true);
                }
                Close();
            });
        }

        #endregion "System Button Event"

        #region "ダイアログ制御"

        /// <summary>
        /// 認証ダイアログ表示
        /// </summary>
        /// <param name="message"></param>
        private void ShowAdminEntryDialog(string message)
        {
            // Can be called from background tasks: the popup update is dispatched to the UI
            // thread. E-mail and password are blanked each time so earlier entries are not shown
            // again.
            Log.DebugFormat("ShowAdminEntryDialog({0})", message);
            App.PutOpeLog("利用者登録ポップアップが開かれました。(メッセージ: {0})", message);
            DispatchUIThread(delegate
            {
                AdminEntry popup = AdministratorEntryPopup;
                popup.SetMessage(message);
                popup.Email = "";
                popup.Password = "";
                popup.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// 認証ダイアログ非表示
        /// </summary>
        private void HideAdminEntryDialog()
        {
            Log.Debug("HideAdminEntryDialog()");
            App.PutOpeLog("利用者登録ポップアップが閉じられました。");
            DispatchUIThread(delegate
            {
                AdministratorEntryPopup.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// 認証ダイアログクリック時処理
        /// </summary>
        private void AdministratorEntryDialog_OnEntryClicked(object sender, EventArgs e)
        {
            // Requests a token with the entered e-mail and password, then holds it in the fields
            // and the web API. ValidateAuthToken then checks the user's role, and only a valid
            // role saves the tokens: access token and expiry to the app database, refresh token to
            // the common database. The view then moves to WebDataLoading. ResendHttpRequest calls
            // this with e null, so e must stay unused.
            Log.Debug("AdministratorEntryDialog_OnEntryClicked()");
            App.PutOpeLog("[登録]ボタンがクリックされました。(利用者登録ポップアップ)");

            // 認証ダイアログから、メールアドレス、パスワード取得
            AdminEntry popup = (AdminEntry)sender;
            string clientId = Properties.Settings.Default.ClientId;

            // 認証トークン取得
            AccessTokenResponse res = _webApi.GetAccessToken(popup.Email, popup.Password, clientId);

            if (!string.IsNullOrEmpty(res.AccessToken))
            {
                // DB保存
                AccessToken = res.AccessToken;
                RefreshToken = res.RefreshToken;
                ExpiresAt = res.ExpiresAt;

                // The web API receives the token before validation because GetUserRole, called
                // from ValidateAuthToken, sends it.
                _webApi.SetAccessToken(res.AccessToken);
                string errorMsg;
                // Nothing has been written to the database yet, so the expiry check inside
                // ValidateAuthToken still reads the previously stored ExpiresAt.
                if (ValidateAuthToken(out errorMsg))
                {
                    try
                    {
                        SystemData.SetValue("AccessToken", AccessToken, App.DatabaseFullPath);
                        SystemData.SetValue("RefreshToken", RefreshToken, App.CommonDatabaseFullPath);
                        SystemData.SetValue("ExpiresAt", ExpiresAt, App.DatabaseFullPath);
                        App.PutOpeLog("利用者が登録されました。(メールアドレス={0})", popup.Email);
                        HideAdminEntryDialog();
                        ChangeStateScanView(ScanView.ViewStatus.WebDataLoading);
                    }
                    catch (SQLiteException sql)
                    {
                        Log.Debug(sql.StackTrace);
                        // A read-only database gets its own message; any other SQLite error gets
                        // the generic write message with the error code appended, and the popup
                        // stays open.
                        if (sql.ResultCode == SQLiteErrorCode.ReadOnly)
                        {
                            errorMsg = Properties.Resources.WriteDBErrorMessage01;
                        }
                        else
                        {
                            errorMsg = Properties.Resources.WriteDBErrorMessage00 + "(" + sql.ErrorCode.ToString() + ")";
                        }
                        popup.SetMessage(errorMsg);
                    }
                }
                else
                {
                    popup.SetMessage(errorMsg);
                }
            }
            else
            {
                // HTTP 200 with a status other than "0" is a server-side refusal, and
                // SetErrorMessage maps the code to a message.
                if (res.HttpStatusIsOk && res.Status != "0")
                {
                    string errorMessage = SetErrorMessage(res.Status);
                    popup.SetMessage(errorMessage);
                    return;
                }
                if (res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    // Records that this registration click must be replayed once proxy credentials
                    // are saved, then shows the proxy popup.
                    _RequestedAuthMethod = 0;
                    ShowProxyAuthEntryDialog("");
                    return;
                }
                // Any other HTTP failure shows its numeric code; an OK response with status "0"
                // but no token gets the generic message.
                if (!res.HttpStatusIsOk)
                {
                    popup.SetMessage(string.Format(Properties.Resources.AdminEntryErrorMessage99, (int)res.StatusCode));
                }
                else
                {
                    popup.SetMessage(Properties.Resources.AdminEntryErrorMessage05);
                }
            }
        }

        /// <summary>
        /// SetMessageに表示するメッセージを設定する
        /// </summary>
        private string SetErrorMessage(string status)
        {
            // Maps the server status string to a resource message. 2001 and 2010 share one text,
            // 2009 and 2014 share another, and 2000 and 1000 get the generic text with the code in
            // parentheses. Any other value, including null (a string switch on null goes to
            // default), gets the generic text alone.
            string message = "";

            switch (status)
            {
                case "2001":
                    message = Properties.Resources.AdminEntryErrorMessage06;
                    break;
                // CRIF_B_No.32対応 メールアドレス重複チェックする
                case "2002":
                    message = Properties.Resources.AdminEntryErrorMessage07;
                    break;
                case "2009":
                    message = Properties.Resources.AdminEntryErrorMessage08;
                    break;
                case "2010":
                    message = Properties.Resources.AdminEntryErrorMessage06;
                    break;
                case "2011":
                    message = Properties.Resources.AdminEntryErrorMessage09;
                    break;
                case "2012":
                    message = Properties.Resources.AdminEntryErrorMessage10;
                    break;
                case "2013":
                    message = Properties.Resources.AdminEntryErrorMessage11;
                    break;
                case "2014":
                    message = Properties.Resources.AdminEntryErrorMessage08;
                    break;
                case "2000":
                    message = Properties.Resources.AdminEntryErrorMessage05 + "(2000)";
                    break;
                case "1000":
                    message = Properties.Resources.AdminEntryErrorMessage05 + "(1000)";
                    break;
                default:
                    message = Properties.Resources.AdminEntryErrorMessage05;
                    break;
            }

            return message;
        }

        /// <summary>
        /// ID登録ダイアログ時に「登録」ボタンが押された時の処理
        /// </summary>
        private void CardIdEntryDialog_OnEntryClicked(object sender, EventArgs e)
        {
            // Sends the card id with the entered e-mail and password so that the server links the
            // card to that member. On success the member becomes the owner and the view moves to
            // ScanReady; on failure the popup shows the mapped message and stays open.
            Log.Debug("CardIdEntryDialog_OnEntryClicked()");
            App.PutOpeLog("[登録]ボタンがクリックされました。(CardID登録ポップアップ)");

            // ID登録ダイアログから、メールアドレス、パスワード取得
            FelicaEntry popup = (FelicaEntry)sender;

            // カードID取得
            FelicaRequest fr = new FelicaRequest
            {
                FelicaId = popup.CardId,
                Email = popup.Email,
                Password = popup.Password
            };

            WaitBegin();
            // If the token refresh fails and no refresh token remains, the registration popup is
            // raised; unlike the list loaders, the card registration request below is still sent
            // either way.
            if (!ReacquireAccessToken(out string errMsg))
            {
                if (string.IsNullOrEmpty(RefreshToken))
                {
                    ShowAdminEntryDialog(errMsg);  // 認証画面
                }
            }
            FelicaResponse res = _webApi.SetFelicaMember(fr);
            WaitEnd();

            string errorMsg = "";
            // Success needs HTTP OK, status 0 and a returned FelicaId equal to the entered card
            // id. Status 0 with a different id returns without any message, leaving the popup as
            // it is.
            if (res.HttpStatusIsOk)
            {
                if (res.Status == 0)
                {
                    // The member is selected in the current list if present, otherwise set as
                    // owner directly; hiding the popup also restarts card monitoring.
                    if (popup.CardId.Equals(res.Member.FelicaId))
                    {
                        App.PutOpeLog("CardIDが登録されました。(カード番号={0},メールアドレス={1})", popup.CardId, popup.Email);
                        // メンバーリストに追加された場合は、このチームに自動で切り替わる
                        if (!this.ScanView.ChangeSelectMemberOnCurrentListIfExist(res.Member.Id))
                        {
                            // チームリストに切り替えることなく、オーナーを設定する
                            this.ScanView.UpdateOwnerInfo(res.Member.Name, res.Member.Id);
                        }
                        ChangeStateScanView(ScanView.ViewStatus.ScanReady);
                        HideCardIdEntryDialog();
                    }
                    return;
                }
                // Status 2 picks its text from MessageType, 128 and 270 share one text, and any
                // unlisted status is shown with its number.
                switch (res.Status)
                {
                    case 2:
                        switch (res.MessageType)
                        {
                            case 1:
                                errorMsg = Properties.Resources.FelicaEntryErrorMessage02;
                                break;
                            case 2:
                                errorMsg = Properties.Resources.FelicaEntryErrorMessage03;
                                break;
                            default:
                                errorMsg = string.Format(Properties.Resources.FelicaEntryErrorMessage06, res.MessageType);
                                break;
                        }
                        break;
                    case 128:
                    case 270:
                        errorMsg = Properties.Resources.FelicaEntryErrorMessage04;
                        break;
                    case 257:
                        errorMsg = Properties.Resources.FelicaEntryErrorMessage01;
                        break;
                    case 263:
                        errorMsg = Properties.Resources.FelicaEntryErrorMessage05;
                        break;
                    case 267:
                        errorMsg = Properties.Resources.FelicaEntryErrorMessage08;
                        break;
                    default:
                        errorMsg = string.Format(Properties.Resources.FelicaEntryErrorMessage98, res.Status);
                        break;
                }
            }
            else if (res.HttpStatusCode == HttpStatusCode.Unauthorized)
            {
                // Example: if the earlier refresh failed, errMsg is non-empty, errorMsg stays ""
                // and the popup message is cleared, since the registration popup already carries
                // the error.
                if (string.IsNullOrEmpty(errMsg))
                    errorMsg = string.Format(Properties.Resources.AdminEntryErrorMessage12, (int)res.HttpStatusCode);
            }
            else
            {
                errorMsg = string.Format(Properties.Resources.FelicaEntryErrorMessage99, (int)res.HttpStatusCode);
            }

            CardIdEntryPopup.SetMessage(errorMsg);
        }

        /// <summary>
        /// カード登録ダイアログ表示
        /// </summary>
        private void ShowCardIdEntryDialog(string cardId)
        {
            Log.Debug("ShowCardIdEntryDialog()");
            App.PutOpeLog("CardID登録ポップアップが開かれました。(カード番号: {0})", cardId);
            // Monitoring stops so that more card touches do not fire while the popup is open;
            // HideCardIdEntryDialog starts it again. The popup is pre-filled with the card id, and
            // its other fields and message are cleared.
            _felicaManager.StopMonitoring();
            DispatchUIThread(delegate
            {
                FelicaEntry popup = CardIdEntryPopup;
                popup.CardId = cardId;
                popup.Email = "";
                popup.Password = "";
                popup.SetMessage("");
                popup.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// カード登録ダイアログ非表示
        /// </summary>
        private void HideCardIdEntryDialog()
        {
            // Hides the popup on the UI thread and resumes card monitoring; used after both a
            // successful registration and a cancel.
            Log.Debug("HideCardIdEntryDialog()");
            App.PutOpeLog("CardID登録ポップアップが閉じられました。");
            DispatchUIThread(delegate
            {
                CardIdEntryPopup.Visibility = Visibility.Hidden;
            });
            _felicaManager.StartMonitoring();
        }

        /// <summary>
        /// ID登録ダイアログ時に「キャンセル」ボタンが押された時の処理
        /// </summary>
        private void CardIdEntryDialog_OnCancelClicked(object sender, EventArgs e)
        {
            Log.Debug("CardIdEntryDialog_OnCancelClicked()");
            App.PutOpeLog("[キャンセル]ボタンがクリックされました。(CardID登録ポップアップ)");
            HideCardIdEntryDialog();
        }

        /// <summary>
        /// Proxy認証ダイアログ表示
        /// </summary>
        /// <param name="message"></param>
        private void ShowProxyAuthEntryDialog(string message)
        {
            // The message argument is only logged; the popup gets a cleared user name and password
            // and no text.
            Log.DebugFormat("ShowProxyAuthEntryDialog({0})", message);

            App.PutOpeLog("Proxy認証ポップアップが開かれました。(メッセージ: {0})", message);
            DispatchUIThread(delegate
            {
                ProxyAuthEntry popup = ProxyEntryPopup;
                popup.UserName = "";
                popup.Password = "";
                popup.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Proxy認証失敗後の処理（保存されているHttpRequestのリトライ）
        /// </summary>
        private void ResendHttpRequest()
        {
            // Hides the proxy popup and replays the request recorded in _RequestedAuthMethod. The
            // field is reset to -1 before the replay so that a new 407 during the replay can
            // record itself again. For 0, AdministratorEntryPopup is passed as sender because that
            // handler casts sender to AdminEntry and reads the e-mail and password still in it.
            Log.Debug("Resend HttpRequest(ProxyAuth)");
            HideProxyAuthEntryDialog();

            if (_RequestedAuthMethod == 0)
            {
                _RequestedAuthMethod = -1;
                AdministratorEntryDialog_OnEntryClicked(AdministratorEntryPopup, null);
            }
            else
            if (_RequestedAuthMethod == 1)
            {
                HideAdminEntryDialog();
                _RequestedAuthMethod = -1;
                // For 1, the registration popup is hidden and the whole startup runs again,
                // including the version check, the auth check and the re-hooking, which removes
                // the old hook first.
                PreProcessing();
            }
        }

        /// <summary>
        /// Proxy認証ダイアログクリック時処理
        /// </summary>
        private void ProxyEntryDialog_OnEntryClicked(object sender, EventArgs e)
        {
            // Saves the trimmed proxy user name and password to the app database, where the web
            // API reads them, and then replays the interrupted request. The replay call is inside
            // the try after the writes, so a SQLite failure shows its message on the popup and
            // nothing is replayed.
            Log.Debug("ProxyEntryDialog_OnEntryClicked()");
            App.PutOpeLog("[認証]ボタンがクリックされました。(Proxy認証ポップアップ)");

            // Proxy認証ダイアログから、Proxyユーザ名、Proxyパスワード取得
            ProxyAuthEntry popup = (ProxyAuthEntry)sender;

            string errorMessage = "";
            try
            {
                string proxyUserName = popup.UserName.Trim();
                string proxyPassword = popup.Password.Trim();
                SystemData.SetValue("ProxyUserName", proxyUserName, App.DatabaseFullPath);
                SystemData.SetValue("ProxyUserPW", proxyPassword, App.DatabaseFullPath);
                App.PutOpeLog("Proxy情報を保存しました。(ユーザー名={0})", proxyUserName);

                ResendHttpRequest();
            }
            catch (SQLiteException sql)
            {
                Log.Debug(sql.StackTrace);
                if (sql.ResultCode == SQLiteErrorCode.ReadOnly)
                {
                    errorMessage = Properties.Resources.WriteDBErrorMessage01;
                }
                else
                {
                    errorMessage = Properties.Resources.WriteDBErrorMessage00 + "(" + sql.ErrorCode.ToString() + ")";
                }
                popup.SetMessage(errorMessage);
            }
        }

        /// <summary>
        /// ProxyAuth非表示
        /// </summary>
        private void HideProxyAuthEntryDialog()
        {
            // Hides the proxy popup on the UI thread; called first by ResendHttpRequest before any
            // replay.
            Log.Debug("HideProxyAuthEntryDialog()");
            App.PutOpeLog("プロキシ認証ポップアップが閉じられました。");
            DispatchUIThread(delegate
            {
                ProxyEntryPopup.Visibility = Visibility.Hidden;
            });
        }

        #endregion "ダイアログ制御"

        #region "Asyncタスクハンドラー"

        /// <summary>
        /// スキャンビューの表示更新
        /// </summary>
        /// <param name="status"></param>
        private void ChangeStateScanView(ScanView.ViewStatus status)
        {
            // Callable from background tasks: the status change is sent to the UI thread with
            // Invoke and finishes before this returns, so a following status check sees the new
            // value.
            Log.DebugFormat("ChangeStateScanView({0})", status);

            DispatchUIThread(delegate
            {
                ScanView.ChangeStatus(status);
            });
        }

        /// <summary>
        /// 再スキャンビューの表示更新
        /// </summary>
        /// <param name="status"></param>
        private void ChangeStateReSendView(ReSendView.ViewStatus status)
        {
            // Same synchronous UI-thread dispatch for the pending-upload view status.
            Log.DebugFormat("ChangeStateReSendView({0})", status);

            DispatchUIThread(delegate
            {
                ReSendView.ChangeStatus(status);
            });
        }
        #endregion

        #region "名刺表示画面のイベント"
        /// <summary>
        /// 名刺画面の同期ボタンがクリックされた時の処理
        /// </summary>
        private void ScanView_SyncRequested(object sender, EventArgs e)
        {
            // The sync button reloads teams and members on the UI thread and waits until the
            // reload is done.
            Log.Debug("ScanView_SyncRequested()");
            App.PutOpeLog("[同期]ボタンがクリックされました。");
            ReloadTeamAndMemberList();
        }

        /// <summary>
        /// チーム一覧とメンバー一覧のリロード
        /// </summary>
        private void ReloadTeamAndMemberList()
        {
            // The whole reload is dispatched synchronously to the UI thread, so the web calls run
            // there and a background caller such as ScanView_WebConnected waits until teams are
            // set. It refreshes the token, fetches the team list, replaces Teams, optionally loads
            // every team's members and then selects the first team.
            Log.Debug("ReloadTeamAndMemberList()");

            DispatchUIThread(delegate
            {
                try
                {
                    // ポップアップ表示中に名刺アップが起こらないように先に表示をする
                    WaitPleasePopup.Visibility = Visibility.Visible;

                    // WaitBegin is inside the try, so the finally always balances it and hides the
                    // wait popup, even on the early returns.
                    WaitBegin();
                    
                    if (!ReacquireAccessToken(out string errMsg))
                    {
                        if (string.IsNullOrEmpty(RefreshToken))
                        {
                            ScanView.InitScanViewStatus();
                            ShowAdminEntryDialog(errMsg);
                            return;
                        }
                        else
                        {
                            ShowErrorDialog(errMsg, null);
                            return;
                        }
                    }

                    // The team list request is sent only after a successful token refresh.
                    TeamsResponse teamsResponse = _webApi.GetTeamList();

                    // 認証エラー時は利用者登録ポップアップを表示する
                    if (teamsResponse.HttpStatusCode == HttpStatusCode.Unauthorized)
                    {
                        ScanView.InitScanViewStatus();
                        ShowAdminEntryDialog(Properties.Resources.AdminEntryErrorMessage12);
                        return;
                    }

                    // チーム一覧をセットして選択状態の全リセット
                    Teams = teamsResponse.Teams;
                    // Replacing Teams drops all member pages cached earlier; the view's team list
                    // is reset from the new object.
                    this.ScanView.SetTeams(Teams);

                    // With cache mode on, page one of every team is fetched now, so later team
                    // switches can read members from the cache.
                    if (Properties.Settings.Default.MemberReadCache)
                    {
                        // 全チームのメンバーを取得する
                        ReloadAllTeamMember();
                    }

                    // 何も選択していない場合には、一番上のチームを選択した状態にする
                    this.ScanView.SelectFirstTeam();
                }
                finally
                {
                    WaitEnd();
                    WaitPleasePopup.Visibility = Visibility.Hidden;
                }

            });
        }

        /// <summary>
        /// 名刺画面の「検索」ボタンがクリックされた時の処理
        /// </summary>
        private void ScanView_FindRequested(object sender, EventArgs e)
        {
            // A search word that is empty or only whitespace is rejected with a message before
            // anything is logged or fetched.
            if (this.ScanView.CurrentFindWord.Trim().Equals(string.Empty))
            {
                ShowErrorDialog(Properties.Resources.FindErrorMessage02, null);
                return;
            }

            Log.Debug("ScanView_FindRequested()");
            App.PutOpeLog("[検索]ボタンがクリックされました。");
            App.PutOpeLog("検索条件={0}", ScanView.CurrentFindWord);
            // In cache mode every team's first page is refetched with the new word before a team
            // is selected, so the list the view then shows is already filtered.
            if (Properties.Settings.Default.MemberReadCache)
            {
                ReloadAllTeamMember();
            }

            // 何もチームが選択されていない状態からの検索だと、他のチームも表示されるため、
            // 選択する処理を追加する
            ScanView.SelectLastTeam();

            // Checked after selecting a team, so the no-match message reflects the list the user
            // now sees.
            if (!ScanView.HasMembers)
            {
                ShowErrorDialog(Properties.Resources.FindErrorMessage01, null);
            }
        }

        /// <summary>
        /// 名刺画面の「検索解除」ボタンがクリックされた時の処理
        /// </summary>
        private void ScanView_FindClearRequested(object sender, EventArgs e)
        {
            // Refetches members using CurrentFindWord as it now stands (in cache mode), then
            // reselects the team so the list is rebuilt.
            Log.Debug("ScanView_FindClearRequested()");
            App.PutOpeLog("[検索解除]ボタンがクリックされました。");

            if (Properties.Settings.Default.MemberReadCache)
            {
                ReloadAllTeamMember();
            }
            ScanView.ReSelectTeam();
        }
        #endregion

        #region "スキャンボタンの処理（スキャンビュー)"
        /// <summary>
        /// 名刺画面の「スキャン」ボタンがクリックされた時の処理
        /// </summary>
        private void ScanView_ScanRequested(object sender, EventArgs e)
        {
            // Resets both scan flags for the new scan and stops card monitoring for its duration.
            // Card monitoring is restarted by WndProc's task, by ResultWaitTimer_Tick or by the
            // owner check below. Options are captured just before ScanStart.
            Log.Debug("ScanView_ScanRequested()");
            App.PutOpeLog("[スキャン]ボタンがクリックされました。");

            IsCancelProcWaiting = false;
            IsUploaded = false;

            // Felicaの読み取りを停止する
            _felicaManager.StopMonitoring();

            // Owner id 0 means no owner is selected; the request is refused and monitoring resumes
            // at once, because no result or timer will restart it.
            if (ScanView.CurrentOwnerId == 0)
            {
                ShowErrorDialog(Properties.Resources.OwnerNotSelectMessage, null);
                App.PutOpeLog("所有者が未選択のためスキャン要求を取り消しました。");
                // スキャンを受け付けない(OwnerSelectWait)のはスキャン要求もとから無効なので状態遷移は不要

                // Felicaの読み取りを再開する
                _felicaManager.StartMonitoring();
                return;
            }

            // スキャン用フォルダの初期化
            App.InitAppPictureDir();

            // スキャン開始要求と状態遷移するのをUI処理から切り離す
            ChangeStateScanView(ScanView.ViewStatus.ScanBeginWait);

            // The options are captured when the scan starts; MoveToSendPool captures them again on
            // the UI thread just before it inserts rows.
            ScanView_SetUploadOptions();

            // スキャン開始要求
            _scannerManager.ScanStart();
        }

        /// <summary>
        /// 名刺表示画面のアップロード設定を、登録用変数にセットする
        /// </summary>
        /// <returns></returns>
        private bool ScanView_SetUploadOptions()
        {
            // 名刺表示画面のアップロード設定を登録用変数にセットする
            _currentUploadOption.OwnerId = ScanView.CurrentOwnerId;
            // The owner name is kept alongside the options for the OwnerName column and the
            // per-owner upload counts.
            _currentOwnerName = ScanView.CurrentOwnerName;
            _currentUploadOption.LanguageId = 2;   // 使用言語は、OCRで英語固定としているため2をセット
            // This 1 is always overwritten below, because every branch of the share checkbox test
            // assigns ShareId.
            _currentUploadOption.ShareId = 1;
            _currentUploadOption.Tags = ScanView.GetTags();

            // OSSに対応する場合のセット
            if (ScanView.OldSrcChkBox.IsChecked.HasValue)
            {
                // Checked gives IsOldSrc 1; unchecked or indeterminate (IsChecked is null) gives
                // 0.
                if (ScanView.OldSrcChkBox.IsChecked.Value)
                {
                    _currentUploadOption.IsOldSrc = 1;
                }
                else
                {
                    _currentUploadOption.IsOldSrc = 0;
                }
            }
            else
            {
                _currentUploadOption.IsOldSrc = 0;
            }

            // Example: IsSharedOption checked gives ShareId 1; unchecked or indeterminate gives 0.
            if (ScanView.IsSharedOption.IsChecked.HasValue)
            {
                if (ScanView.IsSharedOption.IsChecked.Value)
                {
                    _currentUploadOption.ShareId = 1;
                }
                else
                {
                    _currentUploadOption.ShareId = 0;
                }
            }
            else
            {
                _currentUploadOption.ShareId = 0;
            }

            // Always returns true; no caller uses the result.
            return true;
        }

        #endregion

        #region "スキャン中止ボタンの処理"

        /// <summary>
        /// 名刺画面の「スキャン」中止ボタンがクリックされた時の処理
        /// </summary>
        private void ScanView_CancelScanRequested(object sender, EventArgs e)
        {
            // After confirmation, cancel is refused if a result has already been accepted for
            // upload. Otherwise it only sets the flag and the CancelBeginWait status; the result
            // is discarded later, when it arrives in WndProc.
            Log.Debug("ScanView_CancelScanRequested()");
            App.PutOpeLog("[スキャン中止]ボタンがクリックされました。");

            if (!ShowConfirmDialog(Properties.Resources.CancelScanConfirmationMessage))
            {
                App.PutOpeLog("確認によりスキャン中止要求を取り消しました。");
                return;
            }

            if (IsUploaded)
            {
                ShowErrorDialog(Properties.Resources.CancelScanCancelledMessage, null);
                return;
            }

            // WndProc reads this flag to delete the arriving result instead of saving it.
            IsCancelProcWaiting = true;
            ChangeStateScanView(ScanView.ViewStatus.CancelBeginWait);
        }


        #endregion

        #region "Felicaイベント制御"

        /// <summary>
        /// Felicaサービスを開始したときの処理
        /// </summary>
        private void FelicaManager_ServiceOpenSucceeded(object sender, EventArgs e)
        {
            App.PutOpeLog("Felicaサービスを開始しました。");
        }

        /// <summary>
        /// Felicaサービスを開始するのに失敗したときの処理
        /// </summary>
        private void FelicaManager_ServiceOpenFailed(object sender, EventArgs e)
        {
            App.PutErrLog("Felicaサービスの開始に失敗しました。");
        }

        /// <summary>
        /// Felicaサービスを終了したときの処理
        /// </summary>
        private void FelicaManager_ServiceClosed(object sender, EventArgs e)
        {
            App.PutOpeLog("Felicaサービスを終了しました。");
        }

        /// <summary>
        /// Felicaリーダーを検出したときの処理
        /// </summary>
        private void FelicaManager_ReaderDetected(object sender, EventArgs e)
        {
            // The manager may raise this off the UI thread, so the reader-found indicator is
            // updated through the dispatcher.
            DispatchUIThread(delegate
            {
                //Felicaリーダーを検出した画像を表示を行う
                ScanView.SetFelicaReadableState(true);
                App.PutOpeLog("Felicaカードリーダーを検出しました。");
            });
        }

        /// <summary>
        /// Felicaリーダーが存在しなかったときの処理
        /// </summary>
        private void FelicaManager_ReaderNotFound(object sender, EventArgs e)
        {
            // Shows the reader-not-found indicator through the UI dispatcher.
            DispatchUIThread(delegate
            {
                //Felicaリーダーを検出するのに失敗した表示を行う
                ScanView.SetFelicaReadableState(false);
            });
        }

        /// <summary>
        /// Felicaリーダー状態が変更したときの処理
        /// </summary>
        private void FelicaManager_StatusChanged(object sender, FelicaEventArgs e)
        {
            // A null CardInfo means the card was removed, which is only logged. A touched card is
            // looked up on the server; a matching member becomes the owner, and an unknown card
            // opens the card-registration popup.
            Log.Debug("FelicaManager_StatusChanged()");

            if (e.CardInfo == null)
            {
                App.PutOpeLog("Felicaリーダーからカードが取り外されました。");
                return;
            }

            App.PutOpeLog("Felicaリーダーにカードがタッチされました。(カード番号:{0})", e.CardInfo.CardId);

            // カードID取得
            FelicaRequest fr = new FelicaRequest()
            {
                FelicaId = e.CardInfo.CardId
            };

            // If the refresh fails, the registration popup is raised, but the lookup below is
            // still sent; a 401 reply then leads to the registration popup again.
            WaitBegin();
            if (!ReacquireAccessToken(out string errMsg))
            {
                ScanView.InitScanViewStatus();
                ShowAdminEntryDialog(errMsg);  // 認証画面
            }
            FelicaResponse res = _webApi.GetFelicaMember(fr);
            WaitEnd();

            // 401 resets the view and asks for registration; other HTTP failures and non-zero
            // statuses show their numeric codes.
            if (res.HttpStatusCode == HttpStatusCode.Unauthorized)
            {
                ScanView.InitScanViewStatus();
                ShowAdminEntryDialog(Properties.Resources.AdminEntryErrorMessage12);
                return;
            }
            else if (!res.HttpStatusIsOk)
            {
                ShowErrorDialog(string.Format(Properties.Resources.FelicaEntryErrorMessage99, (int)res.HttpStatusCode), null);
                return;
            }
            if (res.Status != 0)
            {
                ShowErrorDialog(string.Format(Properties.Resources.FelicaEntryErrorMessage98, res.Status), null);
                return;
            }

            // カードIDに一致するメンバーが存在する場合
            if (e.CardInfo.CardId.Equals(res.Member.FelicaId))
            {
                // Matching member: the member is selected if they are in the current list.
                // Otherwise the first entry of TeamIds is selected as the team and its list
                // searched again. If the search word still hides them, the member becomes owner
                // without being selected in a list.
                DispatchUIThread(delegate
                {
                    // 内部的にチームを持っているので、チームを先に切り替えてからメンバーを切り替える必要がある
                    // そのため、現在のメンバー一覧に候補であるメンバーがいるかチェックし、あればそれを選択状態にする
                    if (!ScanView.ChangeSelectMemberOnCurrentListIfExist(res.Member.Id))
                    {
                        // メンバー一覧にいない場合はチームをチームを切り替えてその中から候補となるメンバーを選択状態にする
                        // 他に所属するチームがある場合でも先頭のチームを選択状態にする(運用ルールにて先頭のチームにはそのメンバーが所属しているはず)
                        // そのチームを選択状態にしてメンバー一覧を取得する
                        long teamId = res.Member.TeamIds[0];
                        if (ScanView.SelectTeam(teamId))
                        {
                            // 再びメンバー一覧より探して、見つけたら選択状態にする
                            if (!ScanView.ChangeSelectMemberOnCurrentListIfExist(res.Member.Id))
                            {
                                // それでもメンバー一覧にいない場合(絞込み条件で見つからない場合)
                                // メンバー一覧には所属せずに、オーナー情報だけを表示する
                                ScanView.UpdateOwnerInfo(res.Member.Name, res.Member.Id);
                            }
                        }
                    }
                    // This return leaves only the dispatched delegate; the one after it leaves the
                    // handler.
                    return;
                });
                return;
            }

            // Reached when the returned member's FelicaId differs from the touched card's id,
            // meaning the card is not linked to anyone; the registration popup opens with that id.
            ShowCardIdEntryDialog(e.CardInfo.CardId);
        }

        /// <summary>
        /// Felicaリーダーからカード情報読み取りに失敗したときの処理
        /// </summary>
        private void FelicaManager_CardReadFailed(object sender, EventArgs e)
        {
            // A failed card read shows an error; monitoring continues.
            ShowErrorDialog(Properties.Resources.FelicaReadErrorMessage, null);
        }

        #endregion

        #region "スキャナードライバー制御"

        // スキャナマネージャ ApplicationNotInstalledイベントハンドラ
        private void ScannerManager_ApplicationNotInstalled(object sender, ScannerEventArgs e)
        {
            Log.Debug("ScannerManager_ApplicationNotInstalled()");
            // Shows the message the scanner manager supplies for this failure; the same pattern is
            // used for launch and connect failures below.
            ShowErrorDialog(e.Message, null);
        }

        // スキャナマネージャ ApplicationLaunchFailedイベントハンドラ
        private void ScannerManager_ApplicationLaunchFailed(object sender, ScannerEventArgs e)
        {
            Log.Debug("ScannerManager_ApplicationLaunchFailed()");
            ShowErrorDialog(e.Message, null);
        }

        // スキャナマネージャ ApplicationConnectFailedイベントハンドラ
        private void ScannerManager_ApplicationConnectFailed(object sender, ScannerEventArgs e)
        {
            Log.Debug("ScannerManager_ApplicationConnectFailed()");
            ShowErrorDialog(e.Message, null);
        }

        // スキャナマネージャ ControlReservedイベントハンドラ
        private void ScannerManager_ControlReserved(object sender, ScannerEventArgs e)
        {
            // Control has been reserved, so the scanner is now scanning; ScanEndWait makes
            // settings refuse to open and makes close ask for confirmation.
            Log.Debug("ScannerManager_ControlReserved()");

            //前読み取りスキャン画面を表示する。
            ChangeStateScanView(ScanView.ViewStatus.ScanEndWait);
        }

        // スキャナマネージャ ControlReserveFailedイベントハンドラ
        private void ScannerManager_ControlReserveFailed(object sender, ScannerEventArgs e)
        {
            Log.Debug("ScannerManager_ControlReserveFailed()");
            // Reservation failure: the manager's detail goes to the error log, and the user sees a
            // fixed resource message.
            App.PutErrLog(e.Message);
            ShowErrorDialog(Properties.Resources.ScannerControlReserveFailedMessage, null);
        }

        // スキャナマネージャ ScanSucceededイベントハンドラ
        private void ScannerManager_ScanSucceeded(object sender, ScannerEventArgs e)
        {
            // Only logs; the result is handled when its file path arrives in WndProc.
            Log.Debug("ScannerManager_ScanSucceeded()");
        }

        // スキャナマネージャ ScanFailedイベントハンドラ
        private void ScannerManager_ScanFailed(object sender, ScannerEventArgs e)
        {
            Log.Debug("ScannerManager_ScanFailed()");
            // The manager's text goes to the error log, and a fixed message is shown.
            App.PutErrLog(e.Message);
            ShowErrorDialog(Properties.Resources.ScannerScanFailedMessage, null);
        }

        // スキャナマネージャ ControlReleasedイベントハンドラ
        private void ScannerManager_ControlReleased(object sender, ScannerEventArgs e)
        {
            // Only logs; nothing else depends on a successful release.
            Log.Debug("ScannerManager_ControlReleased()");
        }

        // スキャナマネージャ ControlReleaseFailedイベントハンドラ
        private void ScannerManager_ControlReleaseFailed(object sender, ScannerEventArgs e)
        {
            Log.Debug("ScannerManager_ControlReleaseFailed()");
            // Release failure is logged with the manager's text and shown with a fixed message.
            App.PutErrLog(e.Message);
            ShowErrorDialog(Properties.Resources.ScannerControlReleaseFailedMessage, null);
        }

        // スキャナマネージャ ScanThreadCompletedイベントハンドラ
        private void ScannerManager_ScanThreadCompleted(object sender, ScannerEventArgs e)
        {
            // Runs when the scanner thread finishes. If a result was already accepted, nothing is
            // done. Otherwise the fallback timer starts, and unless a cancel is pending the view
            // moves to ResultWait to wait for the result message.
            Log.Debug("ScannerManager_ScanThreadCompleted()");

            // アップロードがすでにされているか中間チェック
            if (IsUploaded)
            {
                // アップロードされた状態なら処理をしない
                return;
            }

            // 異常なスキャン結果ファイル等が送出されてきた場合に画面更新が発生しなくなるを防ぐために
            ResultWaitTimer.Start();
            // With a cancel pending the timer still runs, but the status is left as it is so that
            // the cancel sequence in WndProc controls the state changes.
            if (IsCancelProcWaiting)
            {
                // 中止要求送出処理後にアップロード済みの場合アップロード完了後に所有者情報状態になるので
                // ResultWaitTimerが開始されても状態遷移を行わないように中間でチェックしておく
                return;
            }

            // これ以前に読み取りスキャン中 or スキャンに失敗で画面を更新する
            ChangeStateScanView(ScanView.ViewStatus.ResultWait);
        }

        // ResultWaitTimer Tickイベントハンドラ
        private void ResultWaitTimer_Tick(object sender, EventArgs e)
        {
            // Stopping makes the timer fire only once per start. When it fires, no result came
            // within the timeout, so the view returns to ScanReady and card monitoring, stopped
            // when the scan button was pressed, resumes.
            ResultWaitTimer.Stop();
            ChangeStateScanView(ScanView.ViewStatus.ScanReady);
            _felicaManager.StartMonitoring();
        }

        #endregion

        #region "未送信一覧のイベント"
        /// <summary>
        /// 再送信ボタンがクリックされた時の処理
        /// </summary>
        private void ReSendView_ReSendRequested(object sender, EventArgs e)
        {
            // Needs at least one pending row and a confirmation. The resend then runs on a
            // background task: UploadEndWait blocks scanning, settings and close during
            // SendToSkyDesk in retry mode, UploadBeginWait follows, and the list is reloaded from
            // the database.
            Log.Debug("ReSendView_ReSendRequested()");
            App.PutOpeLog("[再送信]ボタンがクリックされました。");

            if (!ReSendView.HasUploadData)
            {
                ShowInfoDialog(Properties.Resources.UploadPendNothingMessage);
                return;
            }
            if (!ShowConfirmDialog(Properties.Resources.ReSendConfirmMessage))
            {
                return;
            }
            Task.Run(delegate
            {
                WaitBegin();
                // The resend view status is set before sending so that IsEnableScanStatus and the
                // close and settings handlers see an upload in progress.
                ChangeStateReSendView(ReSendView.ViewStatus.UploadEndWait);
                SendToSkyDesk(true);
                ChangeStateReSendView(ReSendView.ViewStatus.UploadBeginWait);

                // 再送信を行う際に再送信中のステータスで項目が追加される
                DispatchUIThread(delegate
                {
                    // Reloaded on the UI thread because the view's controls belong to it; rows
                    // uploaded successfully are gone from the database by now.
                    UpdateReSendView();
                });
                WaitEnd();
            });
        }

        /// <summary>
        /// 削除ボタンがクリックされた時の処理
        /// </summary>
        private void ReSendView_DeleteRequested(object sender, UploadDataEventArgs e)
        {
            // After confirmation, deletes the row with the given id. Its two image files are
            // deleted only when exactly one row was removed. The completion message is shown even
            // if no row matched, and any exception, from the database or from a file delete, shows
            // an error instead.
            Log.Debug("ReSendView_DeleteRequested()");
            App.PutOpeLog("[削除]ボタンがクリックされました。");

            if (ShowConfirmDialog(Properties.Resources.DeleteConfirmationMessage))
            {
                try
                {
                    using (SqlDataAccessor<UploadData> db = new SqlDataAccessor<UploadData>(App.DatabaseFullPath))
                    {
                        UploadData data = new UploadData { Id = e.Id };

                        if (db.Delete(data) == 1)
                        {
                            // ファイル削除
                            File.Delete(e.ForeImage);
                            File.Delete(e.BackImage);

                            ReSendView.Remove(e.Id);
                        }
                    }
                    ShowInfoDialog(Properties.Resources.DeleteComplateMessage);
                }
                catch (Exception ex)
                {
                    ShowErrorDialog("削除に失敗しました。", ex);
                }
            }
        }
        #endregion

        /// <summary>
        /// スキャン結果読み込み、送信ファイル作成処理
        /// </summary>
        /// <param name="resultFilePath">スキャン結果ファイルパス</param>
        private bool MoveToSendPool(string resultFilePath)
        {
            // Turns one scan result file into upload rows. It checks that the listed image count
            // matches the .jpg files on disk and is even and non-zero, and that an owner is
            // selected. It then moves each image to the upload folder and inserts one row per
            // front/back pair, and finally deletes the result file and, in one case, the scanner's
            // temporary folder. Returns true only if every row was inserted.
            Log.DebugFormat("MoveToSendPool({0})", resultFilePath);

            // With false, images are moved with File.Move, which removes them from the scanner's
            // folder; true would copy and overwrite instead.
            const bool isCopyMode = false;   // デバック用。コピーを強制するか。false=移動する。

            ScanResult scanResult = new ScanResult(resultFilePath);
            string dirForDelete = "";
            bool isUnsentDataToDelete = false;

            // IsExist false means the result file could not be used; the else branch at the end
            // reports it and returns false.
            if (scanResult.IsExist)
            {
                // スキャン結果ファイルの整合性のチェック
                string dirFullPath1 = Path.GetDirectoryName(scanResult.Files[0] ?? "");
                // dirFullPath1 is the folder of the first listed image and is used for the count
                // check; dirForDelete is the folder of the result file and may be deleted at the
                // end.
                dirForDelete = Path.GetDirectoryName(resultFilePath);

                string extension = ".jpg";
                // CRIF_Summary_651_名刺読み取り枚数不一致対応
                // スキャン結果ファイルに表記されている枚数と実際の取得画像が異なっている場合の対応
                int actualFileCount = App.GetActualFileCount(dirFullPath1, extension);
                // Example: the result file lists 4 images but 3 .jpg files are present. A warning
                // is shown, every .jpg in that folder and the result file are deleted, and nothing
                // is queued.
                if (actualFileCount != scanResult.FileCount)
                {
                    // 状態が未送信未完了グループ2待ち(アップロード開始待ち状態のとき)に警告を表示させる
                    if (ScanView.CurrentStatus == ScanView.ViewStatus.UploadBeginWait)
                    {
                        // Warnings show only in UploadBeginWait, which WndProc's task sets just
                        // before calling this method, so a normal scan gets a visible message.
                        DispatchUIThread(delegate
                        {
                            string errMsg = string.Format(Properties.Resources.ScanResultUnmatchMessage, scanResult.FileCount, actualFileCount);
                            ShowErrorDialog(errMsg, null);
                        });
                    }

                    // 枚数不一致画像取得枚数で、指定された枚数になっていない場合でも処理は続行する
                    // DBに保存しない対策を実施しているので処理は続行で問題ない
                    // 残りカスの画像を消指す
                    App.DeleteActualFiles(dirFullPath1, extension);
                    //iniファイルごと削除する
                    scanResult.Delete();
                    return false;
                    // CRIF_Summary_651_名刺読み取り枚数不一致対応
                }

                // 性善説で画像枚数が0枚で送られてこないにも関わらず0枚で来た場合の対策
                if (scanResult.FileCount == 0)
                {
                    // 状態が未送信未完了グループ2待ち(アップロード開始待ち状態のとき)に警告を表示させる
                    if (ScanView.CurrentStatus == ScanView.ViewStatus.UploadBeginWait)
                    {
                        DispatchUIThread(delegate
                        {
                            ShowErrorDialog(Properties.Resources.ScanResultNothing, null);
                        });
                    }

                    // 処理を行わせないので、iniファイルごと削除する
                    scanResult.Delete();
                    // With zero images there is nothing to pair or delete, so only the result file
                    // is removed.
                    return false;
                }

                // CRIF_V5.0_No.6
                // 奇数枚目の名刺画像スキャン送信時のケア
                if (scanResult.FileCount % 2 == 1)
                {
                    // 状態が未送信未完了グループ2待ち(アップロード開始待ち状態のとき)に警告を表示させる
                    if (ScanView.CurrentStatus == ScanView.ViewStatus.UploadBeginWait)
                    {
                        DispatchUIThread(delegate
                        {
                            string errMsg = string.Format(Properties.Resources.ScanResultOddNumberMessage, scanResult.FileCount, actualFileCount);
                            ShowErrorDialog(errMsg, null);
                        });
                    }

                    // 奇数枚の名刺のアップロード試行は意味がないので終了する
                    App.DeleteScanImage(resultFilePath);
                    // Images are stored in front/back pairs, so an odd count such as 3 would leave
                    // a half record; the whole scan is dropped via DeleteScanImage instead.
                    return false;
                }

                // CRIF_V5.0_No.20、22
                // 所有者個人情報の設定
                if (ScanView.CurrentOwnerId == 0)
                {
                    // 状態が未送信未完了グループ2待ち(アップロード開始待ち状態のとき)に警告を表示させる
                    if (ScanView.CurrentStatus == ScanView.ViewStatus.UploadBeginWait)
                    {
                        DispatchUIThread(delegate
                        {
                            string errMsg = string.Format(Properties.Resources.OwnerNotScannnigMessage, scanResult.FileCount, actualFileCount);
                            ShowErrorDialog(errMsg, null);
                        });
                    }
                    // 画像のみ処理を切る
                    App.DeleteScanImage(resultFilePath);
                    // The owner can be cleared between pressing scan and the result arriving;
                    // without one, the images are deleted and nothing is queued.
                    return false;
                }
                // CRIF_V5.0_No.20、22

                //// UIスレッドに切り替え
                DispatchUIThread(delegate
                {
                    // Options are captured again on the UI thread because
                    // ScanView_SetUploadOptions reads the view's controls; the values used are the
                    // ones on screen when the result is processed.
                    ScanView_SetUploadOptions();
                });

                // アップロード用フォルダに移動
                try
                {
                    // Even indexes (0, 2, 4…) start a new record and odd indexes complete it; with
                    // 4 images, records are built from images 0+1 and 2+3.
                    Func<int, bool> checkMark = (int i) => { return i % 2 == 0; }; // CRIF_Summary_412取り込みエラーの修正内容取捨選択

                    //CRIF_Branch8_No.72 名刺2枚分の取り込みを1つのオブジェクトの中で行う
                    //これによりCSVのデータの名刺2枚分セットになる
                    UploadData uploadData = null;

                    // One connection is used for every insert of this scan and is disposed after
                    // the last one.
                    using (SqlDataAccessor<UploadData> db = new SqlDataAccessor<UploadData>(App.DatabaseFullPath))
                    {
                        int imageCount = 0;
                        App.PutOpeLog("スキャン結果ファイル({0}件)をアップロード用フォルダ「{1}」に移動します。", scanResult.FileCount, App.UploadDataPath);
                        for (int i = 0; i < scanResult.FileCount; i++)
                        {
                            string sourcePath = scanResult.Files[i] ?? "";
                            // The destination keeps the source file name. File.Move throws if a
                            // file with that name already exists, and the catch below then reports
                            // the failure and returns false.
                            string destinationPath = Path.Combine(App.UploadDataPath, Path.GetFileName(sourcePath));
                            App.PutOpeLog("{0}件目 : {1} → {2}", (i + 1), sourcePath, destinationPath);
                            if (isCopyMode)
                            {
                                File.Copy(sourcePath, destinationPath, true);
                            }
                            else
                            {
                                File.Move(sourcePath, destinationPath);
                            }

                            //CRIF_Branch8_No.72 名刺2枚分の取り込みを1つのオブジェクトの中で行う
                            //これによりCSVのデータの名刺2枚分セットになる
                            if (checkMark(i))
                            {
                                // New rows start at Status -1; SendToSkyDesk later sets -2 while a
                                // row is sending and then stores the server's result.
                                uploadData = new UploadData();
                                uploadData.Status = -1;
                                uploadData.OwnerId = _currentUploadOption.OwnerId;
                                uploadData.OwnerName = _currentOwnerName;
                                uploadData.LanguageId = _currentUploadOption.LanguageId;
                                uploadData.ShareId = _currentUploadOption.ShareId;
                                uploadData.Tags = _currentUploadOption.Tags;
                                uploadData.IsOldSrc = _currentUploadOption.IsOldSrc;
                                // FaceUp 1 means images come front first: images a,b become Fore
                                // a, Back b. Any other value swaps them, giving Fore b, Back a,
                                // and sets isUnsentDataToDelete, which later allows the scanner's
                                // temporary folder to be removed.
                                if (scanResult.FaceUp == 1)
                                {
                                    uploadData.ForeImage = destinationPath;
                                    uploadData.BackImage = "";
                                }
                                else
                                {
                                    uploadData.ForeImage = "";
                                    uploadData.BackImage = destinationPath;
                                    isUnsentDataToDelete = true;
                                }
                            }
                            else
                            {
                                if (scanResult.FaceUp == 1)
                                {
                                    uploadData.BackImage = destinationPath;
                                }
                                else
                                {
                                    uploadData.ForeImage = destinationPath;
                                    isUnsentDataToDelete = true;
                                }

                                // Each completed pair is inserted, and imageCount counts records,
                                // not files: 4 images give 2 inserts and a final log of 2.
                                App.PutOpeLog("{0}枚目 : アップロード用データベースに追加します。", ++imageCount);
                                db.Insert(uploadData);
                                // Cleared after insert so that the check after the loop sees only
                                // an unfinished pair.
                                uploadData = null;
                            }
                        }

                        // 登録されずに残ったデータを追加する
                        if (uploadData != null)
                        {
                            // Inserts a record holding only one side; with the odd-count check
                            // above, this is reached only if the loop ends midway through a pair.
                            App.PutOpeLog("{0}枚目 : アップロード用データベースに追加します。", ++imageCount);
                            db.Insert(uploadData);
                        }
                        App.PutOpeLog("アップロードの準備が完了しました。(計{0}枚)", imageCount);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while moving or inserting shows the error and returns false, and
                    // the caller sends the view back to ScanReady.
                    ShowErrorDialog("アップロードの準備処理でエラーが発生しました。", ex);
                    return false;
                }
            }
            else
            {
                // The result file could not be read, so its path is logged and shown, and nothing
                // is queued.
                Log.Debug("ScanSnap Managerからのスキャン結果INIファイルが不正 " + resultFilePath);

                ShowErrorDialog("スキャン結果INIファイルが不正です" + resultFilePath, null);
                return false;
            }

            //CARISMAのファイルを削除
            scanResult.Delete();

            //ScanSnap Managerの一時フォルダも分かっている場所に移動しているフォルダも削除しておく
            //フォルダ名にScanSnapが入っていることを確認してから、フォルダを再帰的に削除する
            if (!string.IsNullOrEmpty(dirForDelete) && isUnsentDataToDelete && dirForDelete.Contains("ScanSnap"))
            {
                // The result file's folder is deleted recursively only when its path is non-empty,
                // the reversed face order above set isUnsentDataToDelete, and the path contains
                // the vendor folder name the condition tests.
                scanResult.DeleteDirectory(dirForDelete);
            }

            // True tells WndProc's task to move to UploadEndWait and start the upload.
            return true;
        }

        /// <summary>
        /// アップロード用データベースから未送信データを取得し、アップロードする処理
        /// </summary>
        /// <returns></returns>
        private bool SendToSkyDesk(bool retryMode = false)
        {
            // Uploads the rows chosen by the first-upload filter, or by the retry filter in retry
            // mode. Each row is stamped as sending, uploaded, then stamped with its result; status
            // 0 deletes the row and its images. After the loop, success shows the completion box,
            // and failure resets the options and opens the pending-upload list.
            Log.DebugFormat("SendToSkyDesk({0})", retryMode);
            // Starts true, so with zero matching rows the loop is skipped and the completion box
            // still appears.
            bool result = true;

            // アップロード用データベースからデータを取得
            using (SqlDataAccessor<UploadData> db = new SqlDataAccessor<UploadData>(App.DatabaseFullPath))
            {
                UploadData searchObj = new UploadData();
                if (retryMode)
                {
                    searchObj.SetCustomWhereForRetryUploadOnly();
                }
                else
                {
                    searchObj.SetCustomWhereForFirstUploadOnly();
                }

                // All matching rows are read at once and then updated one by one on the same
                // connection.
                List<UploadData> recs = db.Select(searchObj);
                int cnt = 0;

                // アップロード結果集計用
                Dictionary<string, int> uploadedCountByOwner = new Dictionary<string, int>();
                // Counts successful uploads per owner name for the summary log after the loop.
                Action<string> incrementUpload = delegate (string ownerName)
                {
                    if (uploadedCountByOwner.ContainsKey(ownerName))
                    {
                        uploadedCountByOwner[ownerName] += 1;
                    }
                    else
                    {
                        uploadedCountByOwner.Add(ownerName, 1);
                    }
                };

                // プロキシ認証の発生で処理が中断するとき
                // 現在、if文がないと後続の処理が続行されてしまい認証失敗によりエラーが発生するため、isが必要
                // CRIF_Summary_314_
                foreach (UploadData rec in recs)
                {
                    // Once an upload fails, the first-upload mode marks each remaining row -3 with
                    // a not-sent message and skips it, and retry mode stops the loop. Example: 3
                    // rows where row 1 fails and the user declines retry, so rows 2 and 3 become
                    // -3 in the first mode.
                    if (result == false)
                    {
                        if (!retryMode)
                        {
                            rec.Status = -3;
                            rec.StatusDesc = Properties.Resources.UploadStatusMessage00;
                            db.Update(rec);
                        }
                        // 再送信時とき
                        else
                        {
                            break;
                        }
                        continue;
                    }

                    // cnt counts rows actually attempted, and the progress text uses it against
                    // the total number of rows read.
                    App.PutOpeLog("{0}枚目 : アップロードを開始します。", (++cnt));
                    // Progress goes to the resend list when it is visible, and to the wait popup
                    // otherwise; Invoke waits for the update before the upload starts.
                    DispatchUIThread(delegate
                    {
                        if (ReSendView.IsVisible)
                        {
                            ReSendView.SetNowUploading(rec.Id);
                        }
                        else
                        {
                            WaitPleasePopup.SetMessage($"{cnt}枚目を送信中...(全{recs.Count}枚)");
                        }
                    });

                    // アップロード開始日時と、アップロード中のステータスをセット
                    rec.Status = -2;
                    // Status -2 and the begin time are written before the network call, so a row
                    // interrupted mid-upload keeps its sending status and start time in the
                    // database.
                    rec.StatusDesc = Properties.Resources.UploadStatusMessage01;
                    rec.SendBeginTimestamp = GetTimestampToStringForDb();
                    rec.SendEndTimestamp = "";
                    db.Update(rec);

                    // アップロード
                    CardsRRequest cardsRRequest = new CardsRRequest
                    {
                        ForeImage = rec.ForeImage,
                        BackImage = rec.BackImage,
                        OwnerId = rec.OwnerId,
                        ShareId = rec.ShareId,
                        LanguageId = rec.LanguageId,
                        Tags = rec.Tags,
                        IsOldSrc = rec.IsOldSrc
                    };
                    // Upload can prompt and repeat itself until it succeeds or the user cancels,
                    // so result and postStat describe the last attempt.
                    result = Upload(cardsRRequest, out int postStat, out string postStatDesc);

                    // アップロード終了日時と、アップロード結果のステータスをセット
                    rec.SendEndTimestamp = GetTimestampToStringForDb();
                    // Whatever the outcome, the end time, the final status and its text are saved
                    // before deciding whether to delete the row.
                    rec.Status = postStat;
                    rec.StatusDesc = postStatDesc;
                    db.Update(rec);

                    // 正常に送信した場合、アップロード用データベースから削除
                    if (rec.Status == 0)
                    {
                        // Only rows with status 0 are counted, deleted and removed from the
                        // visible resend list.
                        incrementUpload(rec.OwnerName);

                        // 画像削除
                        File.Delete(rec.ForeImage);
                        // Both image files are removed before the row is deleted.
                        File.Delete(rec.BackImage);
                        // DB削除
                        db.Delete(rec);

                        // UIスレッドに切り替え
                        DispatchUIThread(delegate
                        {
                            // 再送信
                            if (ReSendView.IsVisible)
                            {
                                // Removes the row from the resend list only when that view is
                                // visible; otherwise the next UpdateReSendView reload reflects the
                                // deletion.
                                ReSendView.Remove(rec.Id);
                            }
                        });
                    }
                }

                foreach (var r in uploadedCountByOwner)
                {
                    // One summary log line per owner with their count of uploaded cards.
                    App.PutOpeLog("所有者「{0}」の名刺を{1}枚アップロードしました。", r.Key, r.Value);
                }
            }

            // UIスレッドに切り替え
            // 各種処理が成功し、画面遷移が正常に行われた場合
            // 未送信一覧の初期化アップロード完了後に未送信一覧画面が開かれているのにも関わらずスキャンが行われた場合
            // 未送信一覧を開いてから、未送信一覧を閉じるタイミングが重なるとアップロード完了ポップアップを開かれません
            if (result)
            {
                // アップロード完了ポップアップが開かれた際は、返却値を待ち合わせる
                // アップロード完了ポップアップが非表示にならない限りスキャンが行われると不具合が起こるため
                if (ShowUploadInfoDialog(Properties.Resources.UploadComplateMessage))
                {
                    // CRIF_最重要許容範囲変更対応
                    // 初期化はポップアップ表示完了後に行いたい
                    InitUploadOption();
                    // ShowUploadInfoDialog set the flag before showing the box; clearing it only
                    // after the modal box has closed and the options are reset keeps WndProc's
                    // special message in use for as long as the box is open.
                    IsOpenUploadCompleteDlg = false;
                }
            }
            else
            {
                // Failure path: the view returns to OwnerSelectWait with cleared options, and the
                // pending-upload list opens with card monitoring stopped so the user can resend or
                // delete.
                InitUploadOption();

                DispatchUIThread(delegate
                {
                    _felicaManager.StopMonitoring();
                    ScanView.Visibility = Visibility.Hidden;
                    ReSendView.Visibility = Visibility.Visible;
                    UpdateReSendView();
                });
            }

            // CRIF_Summary_314_
            return result;
        }

        /// <summary>
        /// 名刺アップロードAPIにデータを送信
        /// </summary>
        /// <param name="cardsRRequest"></param>
        /// <returns></returns>
        private bool Upload(CardsRRequest cardsRRequest, out int status, out string statusDesc)
        {
            // Sends one front/back pair. A failed token refresh, a 401 or a timeout sets status
            // -3, shows a dialog and returns false without any retry prompt. Otherwise the status
            // comes from the response. Any non-zero status asks the user whether to retry, and
            // choosing retry calls Upload again, overwriting both out values. Example: status 83,
            // retry chosen and then status 0 returns true with status 0.
            Log.DebugFormat("Upload({0})", cardsRRequest);

            // A failed refresh shows its error and, if no refresh token remains, the registration
            // popup.
            if (!ReacquireAccessToken(out string errMsg))
            {
                status = -3;
                statusDesc = errMsg;
                ShowUploadErrorDialog(errMsg, null);  // エラー画面
                if (string.IsNullOrEmpty(RefreshToken))
                {
                    ShowAdminEntryDialog(errMsg);  // 認証画面
                }
                return false;
            }

            // 4. アップロード開始
            CardsRResponse res = _webApi.Upload(cardsRRequest);

            //--- レスポンス受信
            string errorMsg = "";

            // HTTP 200: status 0 is success, and other codes are mapped to a stored status text
            // and a retry-prompt text.
            if (res.HttpStatusIsOk)
            {
                status = res.Status;
                switch (status)
                {
                    case 0:
                        statusDesc = Properties.Resources.UploadStatusMessage02;
                        errorMsg = "";
                        break;
                    // For 276 the texts depend on MaximumTypeId: 0 and 1 have their own messages,
                    // and other values are shown with their number.
                    case 276:
                        switch (res.MaximumTypeId)
                        {
                            case 0:
                                statusDesc = Properties.Resources.UploadStatusMessage04;
                                errorMsg = Properties.Resources.UploadErrorMessage04;
                                break;
                            case 1:
                                statusDesc = Properties.Resources.UploadStatusMessage03;
                                errorMsg = Properties.Resources.UploadErrorMessage03;
                                break;
                            default:
                                statusDesc = string.Format(Properties.Resources.UploadStatusMessage08, res.MaximumTypeId);
                                errorMsg = string.Format(Properties.Resources.UploadErrorMessage08, res.MaximumTypeId);
                                break;
                        }
                        break;
                    // 83 and 84 share one message pair, which includes the numeric status.
                    case 83:
                    case 84:
                        statusDesc = string.Format(Properties.Resources.UploadStatusMessage05, status);
                        errorMsg = string.Format(Properties.Resources.UploadErrorMessage05, status);
                        break;
                    // 265 and 267 likewise share one message pair with the status.
                    case 265:
                    case 267:
                        statusDesc = string.Format(Properties.Resources.UploadStatusMessage06, status);
                        errorMsg = string.Format(Properties.Resources.UploadErrorMessage06, status);
                        break;
                    default:
                        statusDesc = string.Format(Properties.Resources.UploadStatusMessage98, status);
                        errorMsg = string.Format(Properties.Resources.UploadErrorMessage98, status);
                        break;
                }
            }
            else if (res.HttpStatusCode == HttpStatusCode.Unauthorized)
            {
                // The stored refresh token is blanked in the common database, while the in-memory
                // RefreshToken field keeps its value until it is reset elsewhere.
                status = -3;
                statusDesc = Properties.Resources.AdminEntryErrorMessage12;
                ShowUploadErrorDialog(Properties.Resources.AdminEntryErrorMessage12, null);  // エラー画面
                SystemData.SetValue("RefreshToken", "", App.CommonDatabaseFullPath);
                ShowAdminEntryDialog(Properties.Resources.AdminEntryErrorMessage12);  // 認証画面
                return false;
            }
            else if (res.HttpStatusCode == HttpStatusCode.GatewayTimeout || res.WebExceptionStatusCode == WebExceptionStatus.Timeout)
            {
                // Both a 504 reply and a client-side web timeout set status -3 and return false
                // after the timeout message, without a retry prompt.
                status = -3;
                statusDesc = string.Format(Properties.Resources.UploadStatusMessage99, (int)res.HttpStatusCode);
                errorMsg = string.Format(Properties.Resources.UploadErrorMessage99, (int)res.HttpStatusCode);
                ShowUploadErrorDialog(Properties.Resources.UploadErrorMessage09, null);
                return false;
            }
            // CRIF_Summary_651_名刺読み取り枚数不一致対応
            // アップロードの際に名刺のファイルが存在しているか確認する
            else if (!File.Exists(cardsRRequest.ForeImage) || !File.Exists(cardsRRequest.BackImage))
            {
                // For other non-OK responses, a missing front or back image file gives status -4
                // with its own message.
                status = -4;
                statusDesc = Properties.Resources.UploadStatusMessage07;
                errorMsg = Properties.Resources.UploadErrorMessage07;
            }
            // CRIF_Summary_651_名刺読み取り枚数不一致対応
            else
            {
                // Remaining HTTP failures take the status from the response's GetLastStatus and
                // show the HTTP code.
                status = res.GetLastStatus();
                statusDesc = string.Format(Properties.Resources.UploadStatusMessage99, (int)res.HttpStatusCode);
                errorMsg = string.Format(Properties.Resources.UploadErrorMessage99, (int)res.HttpStatusCode);
            }

            // CRIF_Summary_314_
            return status == 0 || (ShowUploadRetryDialog(errorMsg) && Upload(cardsRRequest, out status, out statusDesc));
        }

        /// <summary>
        /// Local time as a fixed-width 19-character string (8 date digits, underscore, 6 time
        /// digits, underscore, 3 millisecond digits), so text order matches time order.
        /// </summary>
        private static string GetTimestampToStringForDb()
        {
            return DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
        }

        /// <summary>
        /// 未送信データの有無
        /// </summary>
        private bool HasUploadPending()
        {
            // True when at least one row matches the retry filter; used after connecting to tell
            // the user that uploads are pending.
            Log.Debug("HasUploadPending()");

            // アップロード用データベースからデータを取得
            using (SqlDataAccessor<UploadData> db = new SqlDataAccessor<UploadData>(App.DatabaseFullPath))
            {
                UploadData searchObj = new UploadData();
                searchObj.SetCustomWhereForRetryUploadOnly();
                return db.GetCount(searchObj) > 0;
            }
        }

        #region "MouseCursor操作"
        /// <summary>
        /// Each WaitBegin must be matched by one WaitEnd, or the wait cursor stays on; callers pair
        /// them with try/finally where early returns are possible.
        /// </summary>
        public void WaitBegin()
        {
            ++WaitNestLevel;
            UpdateMouseCursor();
        }
        public void WaitEnd()
        {
            --WaitNestLevel;
            UpdateMouseCursor();
        }
        private void UpdateMouseCursor()
        {
            DispatchUIThread(delegate
            {
                // Mouse.OverrideCursor applies to the whole application, and null restores the
                // normal cursor of each control.
                Mouse.OverrideCursor = WaitNestLevel > 0 ? Cursors.Wait : null;
            });
        }
        #endregion

        #region "ポップアップ表示やアップロード画面の制御(未登録)"
        /// <summary>
        /// 名刺読み取り取り込み時、通信中に表示されるダイアログを表示
        /// </summary>
        private void ShowWaitPlease()
        {
            // Shows the wait popup with the default text; SendToSkyDesk later replaces that text
            // with per-row progress.
            DispatchUIThread(delegate
            {
                // ポップアップ表示中に名刺アップが起こらないように先に表示をする
                WaitPleasePopup.SetMessage(Properties.Resources.ApplicationStatusMessage00);
                WaitPleasePopup.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// 名刺読み取り中通信中に表示されるダイアログを非表示
        /// </summary>
        private void HideWaitPlease()
        {
            // Hides the wait popup through the UI dispatcher; WndProc's task calls this after
            // saving and uploading, and its catch calls it too.
            DispatchUIThread(delegate
            {
                WaitPleasePopup.Visibility = Visibility.Hidden;
            });
        }


        /// <summary>
        /// 情報メッセージを表示
        /// </summary>
        public void ShowInfoDialog(string infoMessage, string title = null)
        {
            // Logs the message, then shows a modal box owned by this window; because Invoke is
            // synchronous, a background caller waits until the user closes it.
            App.PutOpeLog("ポップアップメッセージ : {0}", infoMessage);

            DispatchUIThread(delegate
            {
                MessageBox.Show(this, infoMessage, title ?? Properties.Resources.DefaultPopupTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        /// <summary>
        /// 情報メッセージを表示
        /// 完了までをチェックする。
        /// </summary>
        public bool ShowUploadInfoDialog(string infoMessage, string title = null)
        {
            App.PutOpeLog("ポップアップメッセージ : {0}", infoMessage);
            // The flag goes up before the box opens so that WndProc, running while the box is
            // modal, uses the box-open error text; SendToSkyDesk clears it afterwards.
            IsOpenUploadCompleteDlg = true;
            // UIスレッドからアクセスしていなければアクセスして実行する場合は、Action外で返却値が必要な場合は、以下で包んでください
            return DispatchUIThread(() =>
            {
                return MessageBox.Show(this, infoMessage, title ?? Properties.Resources.DefaultPopupTitle, MessageBoxButton.OK, MessageBoxImage.Information) == MessageBoxResult.OK;
            });
        }


        /// <summary>
        /// エラーメッセージを表示して失敗した場合はfalseを返却
        /// チェックも行いたい場合にはこちらを呼び出す
        /// </summary>
        public bool ShowUploadErrorDialog(string errorMessage, Exception exception, string title = null)
        {
            // Same logging as ShowErrorDialog, and the exception text is added to the shown
            // message only when DebugMode is set; it additionally returns whether OK was pressed.
            App.PutOpeLog("ポップアップメッセージ : {0}", errorMessage);
            App.PutErrLog(errorMessage);
            if (exception != null)
            {
                App.PutErrLog(exception.ToString());
                if (Properties.Settings.Default.DebugMode)
                {
                    errorMessage = errorMessage + "\r\n\r\n" + exception.ToString();
                }
            }

            // UIスレッドからアクセスしていなければアクセスして実行する場合は、Action外で返却値が必要な場合は、以下で包んでください
            return DispatchUIThread(() =>
            {
                return MessageBox.Show(this, errorMessage, title ?? Properties.Resources.DefaultPopupTitle, MessageBoxButton.OK, MessageBoxImage.Error) == MessageBoxResult.OK;
            });
        }

        /// <summary>
        /// エラーメッセージを表示
        /// </summary>
        public void ShowErrorDialog(string errorMessage, Exception exception, string title = null)
        {
            // Logs to both logs; the exception goes to the error log always, and into the visible
            // text only in DebugMode.
            App.PutOpeLog("ポップアップメッセージ : {0}", errorMessage);
            App.PutErrLog(errorMessage);
            if (exception != null)
            {
                App.PutErrLog(exception.ToString());
                if (Properties.Settings.Default.DebugMode)
                {
                    errorMessage = errorMessage + "\r\n\r\n" + exception.ToString();
                }
            }

            DispatchUIThread(delegate
            {
                MessageBox.Show(this, errorMessage, title ?? Properties.Resources.DefaultPopupTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            });
        }

        /// <summary>
        /// 確認メッセージを表示
        /// </summary>
        public bool ShowConfirmDialog(string confirmMessage, string title = null)
        {
            // Cancel is the default button, so pressing Enter or closing the box counts as a
            // refusal; only OK returns true, and the choice is logged.
            App.PutOpeLog("ポップアップメッセージ : {0}", confirmMessage);

            // UIスレッドからアクセスしていなければアクセスして実行する場合は、Action外で返却値が必要な場合は、以下で包んでください
            return DispatchUIThread(() =>
            {
                bool result = MessageBox.Show(this, confirmMessage, title ?? Properties.Resources.DefaultPopupTitle, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel) == MessageBoxResult.OK;
                App.PutOpeLog("ポップアップメッセージに対して[{0}]が選択されました。", result ? "OK" : "CANCEL");
                return result;
            });
        }


        /// <summary>
        /// アップロード再試行メッセージを表示
        /// </summary>
        public bool ShowUploadRetryDialog(string errorMessage, string title = null)
        {
            // Uses a message box whose OK button shows the retry caption; returns true only for
            // that button, which Upload treats as a request to try again.
            App.PutOpeLog("ポップアップメッセージ : {0}", errorMessage);
            App.PutErrLog(errorMessage);
            // UIスレッドからアクセスしていなければアクセスして実行する場合は、Action外で返却値が必要な場合は、以下で包んでください
            return DispatchUIThread(() =>
            {
                ButtonTextCustomizableMessageBox box = new ButtonTextCustomizableMessageBox { ButtonText = { OK = Properties.Resources.ButtonCaptionAsRetry } };
                bool result = box.Show(this, errorMessage, title ?? Properties.Resources.DefaultPopupTitle, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK;
                App.PutOpeLog("ポップアップメッセージに対して[{0}]が選択されました。", result ? "再試行" : "CANCEL");
                return result;
            });
        }

        /// <summary>
        /// アップロード用設定を初期化する
        /// </summary>
        private void InitUploadOption()
        {
            // Returns the scan view to OwnerSelectWait and clears its upload options; the call is
            // already on the UI thread, so ChangeStateScanView runs inline.
            DispatchUIThread(delegate
            {
                ChangeStateScanView(ScanView.ViewStatus.OwnerSelectWait);
                ScanView.InitUploadOption();
            });
        }

        #endregion
        /// <summary>
        /// Returns true without a network call while the stored token has more than AlertTime
        /// minutes left. Otherwise it asks for a new token with the refresh token. The result is
        /// checked in order: a mapped server status, then a 407 proxy message, then 401, which
        /// deletes all tokens, then an empty token. Only then are the new token and its expiry
        /// stored. The refresh token itself is not replaced.
        /// </summary>
        private bool ReacquireAccessToken(out string errorMsg)
        {
            errorMsg = "";
            if (CheckExpirationDate())
            {
                return true;
            }
            // 取得後に保持期間のチェック
            // リフレッシュトークンを使用した処理と合わせて呼び出し元で処理を制御するように
            string clientId = Properties.Settings.Default.ClientId;
            AccessTokenResponse res = _webApi.GetAccessTokenByRefreshToken(RefreshToken, clientId);
            // HTTP 200 with a non-zero status string is a server refusal, and SetErrorMessage maps
            // it to text.
            if (res.HttpStatusIsOk && res.Status != "0")
            {
                errorMsg = SetErrorMessage(res.Status);
                return false;
            }

            // Unlike the user-role and version checks, a 407 here only returns the proxy text and
            // does not record a request to replay.
            if (res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                string errMsg = Properties.Resources.WebRequestFailedMessage;
                string errMsg1 = Properties.Resources.WebRequestFailedProxy01;
                string errMsg2 = Properties.Resources.WebRequestFailedProxy02;

                errorMsg = errMsg + Environment.NewLine + errMsg1 + Environment.NewLine + errMsg2;
                return false;
            }
            if (res.StatusCode == HttpStatusCode.Unauthorized)
            {
                errorMsg = Properties.Resources.AdminEntryErrorMessage12;
                // DeleteToken also blanks the RefreshToken field, which is why callers test it
                // after a failure to decide on showing the registration popup.
                DeleteToken();
                return false;
            }
            if (string.IsNullOrEmpty(res.AccessToken))
            {
                errorMsg = Properties.Resources.AdminEntryErrorMessage05;
                return false;
            }
            // An empty return means the save succeeded; otherwise it holds the SQLite error text.
            errorMsg = SetAccessTokenToDB(res.AccessToken, res.ExpiresAt);
            if (!string.IsNullOrEmpty(errorMsg))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// AccessToken有効期限の判定
        /// </summary>
        /// <returns></returns>
        public bool CheckExpirationDate()
        {
            // ExpiresAt is stored as Unix milliseconds, so it is divided by 1000 before
            // conversion. Example: with AlertTime "5", 12 minutes left returns true and 3 minutes
            // left returns false, which triggers a refresh. An empty or unparsable value, for
            // instance after DeleteToken, throws and returns false.
            try
            {
                DateTimeOffset dateTimeStamp = DateTimeOffset.FromUnixTimeSeconds(long.Parse(SystemData.GetValue("ExpiresAt", App.DatabaseFullPath)) / 1000);
                // FromUnixTimeSeconds already yields a UTC offset, so .DateTime gives UTC clock
                // time that can be compared with DateTime.UtcNow.
                dateTimeStamp = dateTimeStamp.ToUniversalTime();
                DateTime ExpiresAtTime = dateTimeStamp.DateTime;
                DateTime now = DateTime.UtcNow;
                TimeSpan subTime = ExpiresAtTime.Subtract(now);
                if (subTime.TotalMinutes > double.Parse(Properties.Settings.Default.AlertTime))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// APIから取得したAccessTokenとの有効期限をDBに保存する
        /// </summary>
        /// <param name="AccessToken"></param>
        /// <param name="expiresAt"></param>
        /// <returns></returns>
        private string SetAccessTokenToDB(string AccessToken, string expiresAt)
        {
            // The field and the web API get the new token before the database write, so later
            // requests in this session use it even if the write fails.
            this.AccessToken = AccessToken;
            _webApi.SetAccessToken(AccessToken);
            string errorMessage = "";
            try
            {
                SystemData.SetValue("AccessToken", this.AccessToken, App.DatabaseFullPath);
                SystemData.SetValue("ExpiresAt", expiresAt, App.DatabaseFullPath);
                App.PutOpeLog("AccessTokenが再登録されました。(認証トークン有効期限={0})", expiresAt);
            }
            catch (SQLiteException sql)
            {
                Log.Debug(sql.StackTrace);
                if (sql.ResultCode == SQLiteErrorCode.ReadOnly)
                {
                    errorMessage = Properties.Resources.WriteDBErrorMessage01;
                }
                else
                {
                    errorMessage = Properties.Resources.WriteDBErrorMessage00 + "(" + sql.ErrorCode.ToString() + ")";
                }
                // Read-only databases get their own text, and other SQLite errors get the generic
                // text with the code; the caller treats any non-empty return as a failed refresh.
                return errorMessage;
            }

            return errorMessage;
        }

        /// <summary>
        /// 認証チェック
        /// 1. AccessTokenを使用したトークンの有効性確認
        /// 2. RefreshTokenを使用したAccessTokenの再取得
        /// (いずれもAPI認証エラー時に、認証ポップアップを表示する前提)
        /// </summary>
        /// <param name="message">表示するメッセージ</param>
        /// <returns></returns>
        private bool ValidateAuthToken(out string message)
        {
            // Returns false with an empty message when no refresh token is held, and false with
            // the refresh error if renewal fails. Otherwise it asks the server for the user's
            // role: roles 0, 1 and 2 pass, and -1 and other roles fail with messages. A 407
            // records a PreProcessing replay and opens the proxy popup.
            bool result = false;
            message = "";

            // RefreshTokenの保持がない場合には、取得できないので処理を終了する
            if (string.IsNullOrEmpty(RefreshToken))
            {
                // The empty message reaches DoAuth, which then shows the registration popup with
                // no text.
                return result;
            }
            // 取得後に保持期間のチェック
            // 再取得処理内にリフレッシュトークンを使用した処理と合わせて呼び出し元で処理を制御するように
            if (!ReacquireAccessToken(out message))
            {
                return result;
            }

            // The API is given the current token, which may have just been renewed, before the
            // role request.
            _webApi.SetAccessToken(AccessToken);

            UserRoleResponse res = _webApi.GetUserRole();

            // HttpStatusIsOkにて認証エラーも返却があるので使用して良い
            if (res.HttpStatusIsOk)
            {
                // HTTP OK with status 0 means the role is valid to inspect; any other status is
                // shown with its number.
                if (res.Status == 0)
                {
                    switch (res.RoleId)
                    {
                        case -1:
                            message = Properties.Resources.AdminEntryErrorMessage02;
                            break;
                        case 0:
                        case 1:
                        case 2:
                            result = true;
                            break;
                        default:
                            message = string.Format(Properties.Resources.AdminEntryErrorMessage04, res.RoleId);
                            break;
                    }
                }
                else
                {
                    message = string.Format(Properties.Resources.AdminEntryErrorMessage98, res.Status);
                }
            }
            else
            if (res.HttpStatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                // 認証チェックで表示されることを見据えて、MainWindowのPreProssecingメソッド内で認証メソッドを呼び出してProxy認証が走るようにする
                _RequestedAuthMethod = 1;
                // Code 1 makes ResendHttpRequest rerun PreProcessing after proxy credentials are
                // saved; the message stays empty.
                ShowProxyAuthEntryDialog("");
            }
            else
            if (res.HttpStatusCode == HttpStatusCode.Unauthorized)
            {
                // 401 and other HTTP failures leave result false, and the message is shown on the
                // registration popup.
                message = Properties.Resources.AdminEntryErrorMessage12;
            }
            else
            {
                message = string.Format(Properties.Resources.AdminEntryErrorMessage99, (int)res.HttpStatusCode);
            }
            return result;
        }

        /// <summary>
        /// バージョンチェック
        /// </summary>
        private async void CheckUploaderVersion()
        {
            // async void: PreProcessing continues as soon as the task starts. Inside the task, an
            // error is shown only when CheckVersion returns a message; the proxy branch returns
            // none, so only the proxy popup appears.
            Log.Debug("CheckVersion()");

            // ここで非同期処理に切り替え
            // UI処理が待たされないように
            await Task.Run(delegate
            {
                if (!CheckVersion(out var message))
                {
                    if (!string.IsNullOrEmpty(message))
                    {
                        ShowErrorDialog(message, null);
                    }
                }
            });
        }

        /// <summary>
        /// バージョンチェック
        /// </summary>
        private bool CheckVersion(out string message)
        {
            // Reports the executing assembly's version, falling back to the AppVersion setting if
            // reading it throws. Returns true only for HTTP OK with ResultIsTrue; false with OK
            // gives the outdated-version message, and a 407 records a PreProcessing replay.
            bool result = false;
            var UploaderVer = Properties.Settings.Default.AppVersion;
            message = "";
            try
            {
                UploaderVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }

            var vRes = _webApi.CheckVersion(UploaderVer);
            if (vRes.HttpStatusIsOk)
            {
                if (vRes.ResultIsTrue)
                {
                    result = true;
                }
                else
                {
                    message = Properties.Resources.VersionChkStatusMessage00;
                }
            }
            else
            if (vRes.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                // 認証チェックで表示されることを見据えて、MainWindowのPreProssecingメソッド内で認証メソッドを呼び出してProxy認証が走るようにする
                _RequestedAuthMethod = 1;
                ShowProxyAuthEntryDialog("");
            }
            else
            if (!vRes.HttpStatusIsOk)
            {
                // When an exception is attached, its message is appended as a new line to the
                // format text before formatting, so the HTTP code still fills {0} in the first
                // line.
                message = string.Format(Properties.Resources.VersionChkStatusMessage01, (int)vRes.StatusCode);
                if (vRes.Exception != null)
                {
                    message = Properties.Resources.VersionChkStatusMessage01 + Environment.NewLine + vRes.Exception.Message;
                    message = string.Format(message, (int)vRes.StatusCode);
                }
            }
            else
            {
                message = string.Format(Properties.Resources.VersionChkStatusMessage01, (int)vRes.StatusCode);
            }

            return result;
        }

        /// <summary>
        /// 認証
        /// </summary>
        private async void DoAuth()
        {
            // Runs the role check on a background task; success moves the scan view to
            // WebDataLoading, and failure opens the registration popup with the returned message.
            Log.Debug("DoAuth()");

            // ここで非同期処理に切り替え
            // UI処理が待たされないように
            await Task.Run(delegate
            {
                if (ValidateAuthToken(out var message))
                {
                    ChangeStateScanView(ScanView.ViewStatus.WebDataLoading);
                }
                else
                {
                    ShowAdminEntryDialog(message);
                }
            });
        }

        /// <summary>
        /// 認証情報削除
        /// </summary>
        private void DeleteOAuthToken()
        {
            // Blanks all tokens through DeleteToken, then refreshes the settings view so it shows
            // that no user is registered.
            Log.Debug("DeleteAccessToken()");
            string accessToken = SystemData.GetAccessToken(App.CommonDatabaseFullPath);
            DeleteToken();
            this.SettingsView.Refresh();
        }

        /// <summary>
        /// トークン削除
        /// </summary>
        private void DeleteToken()
        {
            // Blanks the four token keys in the app and common databases. The finally clears the
            // in-memory fields and balances WaitBegin even when a SQLite error occurs, because the
            // return inside the catch still runs the finally.
            Log.Debug("DeleteToken()");

            try
            {
                WaitBegin();
                // DB保存
                SystemData.SetValue("AccessToken", "", App.DatabaseFullPath);
                SystemData.SetValue("ExpiresIn", "", App.DatabaseFullPath);
                // The refresh token is blanked in the common database, matching where
                // PreProcessing and SettingsView_ChangeViewRequested read it.
                SystemData.SetValue("RefreshToken", "", App.CommonDatabaseFullPath);
                SystemData.SetValue("ExpiresAt", "", App.DatabaseFullPath);

                Log.Debug("トークンを削除しました。");
            }
            catch (SQLiteException sql)
            {
                string errorMessage = "";
                Log.Debug(sql.StackTrace);
                if (sql.ResultCode == SQLiteErrorCode.ReadOnly)
                {
                    errorMessage = Properties.Resources.WriteDBErrorMessage01;
                }
                else
                {
                    errorMessage = Properties.Resources.WriteDBErrorMessage00 + "(" + sql.ErrorCode.ToString() + ")";
                }
                ShowErrorDialog(errorMessage, null);
                return;
            }
            finally
            {
                // Clearing RefreshToken here is what makes later callers take the
                // registration-popup branch.
                AccessToken = "";
                RefreshToken = "";
                ExpiresIn = "";
                ExpiresAt = "";
                WaitEnd();
            }
        }
    }
}

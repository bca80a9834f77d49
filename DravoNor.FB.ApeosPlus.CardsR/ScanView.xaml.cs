/*
 * Scanning-screen user control that passes clicks, searches and team or member picks from its
 * child controls on to its own events, leaving the work itself to whoever handles them. The
 * handler then drives the screen through ChangeStatus. Each status enables or disables the input
 * controls, sets the scan button caption and shows a status message. Leaving WebConnecting raises
 * WebConnected once. Owner name, tags and the team and member lists are kept here or delegated to
 * TeamListView and MemberListView, so a host reads CurrentTeamId, CurrentOwnerId, CurrentFindWord
 * and GetTags after the matching events.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// ScanView.xaml の相互作用ロジック
    /// </summary>
    public partial class ScanView : UserControl
    {
        /// <summary>
        /// Screen states in the order a scan passes through them; ChangeStatus maps each one to a
        /// set of enabled controls and a message.
        /// </summary>
        public enum ViewStatus
        {
            WebConnecting = 0,
            WebDataLoading,
            OwnerSelectWait,
            ScanReady,
            ScanBeginWait,
            ScanEndWait,
            UploadBeginWait,
            UploadEndWait,
            CancelBeginWait,
            CancelEndWait,
            ResultWait
        }

        /// <summary>
        /// Starts at WebConnecting and stays there until ChangeStatus is given any other status;
        /// InitScanViewStatus puts it back.
        /// </summary>
        public ScanView.ViewStatus CurrentStatus { get; private set; }

        public event EventHandler WebConnected;
        public event EventHandler SyncRequested;
        public event TeamListControl.TeamSelectChangedEventHandler TeamSelectChanged;
        public event MemberListControl.MemberSelectChangedEventHandler MemberSelectChanged;
        public event MemberListControl.ScrolledToMemberListBottomEventHandler ScrolledToMemberListBottom;
        public event EventHandler ScanRequested;
        public event EventHandler CancelScanRequested;
        public event EventHandler FindRequested;
        public event EventHandler FindClearRequested;
        public event EventHandler ChangeViewRequested;

        public long CurrentTeamId { get; private set; }
        public long CurrentOwnerId { get; private set; }
        public String CurrentOwnerName { get; private set; }
        public String CurrentFindWord { get; private set; }

        /// <summary>
        /// Derived from the clear button, which FindButton_Click shows after a non-empty search and
        /// which sync or clear hides again.
        /// </summary>
        public bool IsFindResultMode
        {
            get
            {
                return (FindClearButton.Visibility == Visibility.Visible);
            }
        }

        public bool IsFelicaReadable { get; private set; }

        public void SetFelicaReadableState(bool isReadable)
        {
            IsFelicaReadable = isReadable;
            // Re-applying the same status rebuilds the message text. From WebConnecting this
            // returns early and changes nothing; from any later status it does not raise
            // WebConnected again, because that status is no longer WebConnecting.
            ChangeStatus(CurrentStatus);// フェリカ対応可否に応じたメッセージ表記変更のためステータス再設定

        }

        public ScanView()
        {
            InitializeComponent();

            //
            // Connect Event
            //
            SyncButton.Click += SyncButton_Click;
            ScanButton.Click += ScanButton_Click;
            FindButton.Click += FindButton_Click;
            FindClearButton.Click += FindClearButton_Click;
            ChangeViewButton.Click += ChangeViewButton_Click;
            TeamListView.TeamSelectChanged += TeamListViewTeamSelectChanged;
            MemberListView.MemberSelectChanged += MemberListViewMemberSelectChanged;
            MemberListView.ScrolledToMemberListBottom += MemberListViewScrolledToBottom;

            // Set directly, not through ChangeStatus, so no control states or messages are applied
            // until the host calls ChangeStatus.
            CurrentStatus = ViewStatus.WebConnecting;
        }

        public void PageInitialize()
        {
            // Passing null here leaves the member list empty; UpdateOwnerInfo with no arguments
            // then shows the not-selected owner text.
            MemberListView.SetMembers(null);
            UpdateOwnerInfo();
            ClearTagsText();
        }

        private void DispatchUIThread(Action action)
        {
            // Runs the action synchronously in both cases: directly on the UI thread, otherwise
            // through Dispatcher.Invoke, which blocks the caller until it has run.
            if (CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(action);
            }
        }

        //
        // Event Handler
        //

        void SyncButton_Click(object sender, RoutedEventArgs e)
        {
            FindWordEditField.Text = "";
            // The search word and tags are cleared before SyncRequested is raised, so handlers
            // already read an empty CurrentFindWord.
            CurrentFindWord = "";
            ClearTagsText();
            if (SyncRequested != null) SyncRequested(this, null);
            FindClearButton.Visibility = Visibility.Hidden;
        }

        void FindButton_Click(object sender, RoutedEventArgs e)
        {
            // Stored before FindRequested is raised so handlers can read it. A blank search still
            // raises the event but leaves the clear button's visibility as it was.
            CurrentFindWord = FindWordEditField.Text.Trim();
            if (FindRequested != null) FindRequested(this, null);
            if (!(FindWordEditField.Text.Trim().Equals(string.Empty)))
            {
                FindClearButton.Visibility = Visibility.Visible;
            }
        }

        void FindClearButton_Click(object sender, RoutedEventArgs e)
        {
            FindWordEditField.Text = "";
            CurrentFindWord = "";
            if (FindClearRequested != null) FindClearRequested(this, null);
            FindClearButton.Visibility = Visibility.Hidden;
        }

        void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            // One button serves both actions: ScanRequested in the two owner states,
            // CancelScanRequested in ScanEndWait, where ChangeStatus gives it the cancel caption,
            // and no event in any other state.
            if (CurrentStatus == ViewStatus.OwnerSelectWait || CurrentStatus == ViewStatus.ScanReady)
            {
                if (ScanRequested != null) ScanRequested(this, null);
            }
            else if (CurrentStatus == ViewStatus.ScanEndWait)
            {
                if (CancelScanRequested != null) CancelScanRequested(this, null);
            }
        }

        private string GetFelicaMessage()
        {
            // With the reader unavailable the message area is left empty instead of showing the
            // reader message.
            return IsFelicaReadable ? Properties.Resources.ApplicationStatusMessage01 : "";
        }

        public void ChangeStatus(ScanView.ViewStatus status)
        {
            // Each case first sets every control in GetEnableChangeableControls to one state and
            // then overrides single controls, so the order of the lines within a case matters.
            switch (status)
            {
                case ViewStatus.WebConnecting:
                    // Web接続待ち
                    ChangeEnableAll(false);
                    MessageDispField.Content = Properties.Resources.ApplicationStatusMessage00;
                    // Returns before CurrentStatus is updated, so the status stays WebConnecting
                    // and WebConnected is not raised.
                    return;

                case ViewStatus.WebDataLoading:
                    // 名刺情報取得待ち
                    ChangeEnableAll(false);
                    MessageDispField.Content = Properties.Resources.ApplicationStatusMessage00;
                    break;

                case ViewStatus.OwnerSelectWait:
                    // 所有者未選択状態
                    ChangeEnableAll(true);
                    // No owner is chosen yet, so only the scan button stays disabled while
                    // searching and list selection remain usable.
                    ScanButton.IsEnabled = false;
                    ScanButton.Content = Properties.Resources.ButtonCaptionAsScan;
                    MessageDispField.Content = GetFelicaMessage();
                    break;

                case ViewStatus.ScanReady:
                    // 所有者選択済み状態
                    ChangeEnableAll(true);
                    ScanButton.Content = Properties.Resources.ButtonCaptionAsScan;
                    MessageDispField.Content = GetFelicaMessage();
                    break;

                case ViewStatus.ScanBeginWait:
                    // スキャン実行開始
                    ChangeEnableAll(false);
                    MessageDispField.Content = Properties.Resources.ApplicationStatusMessage10;
                    break;

                case ViewStatus.ScanEndWait:
                    // スキャン動作中（中止可能状態）
                    ChangeEnableAll(false);
                    // Everything else is disabled, and the scan button stays enabled showing the
                    // cancel caption, so the only possible action is cancelling the scan.
                    ScanButton.Content = Properties.Resources.ButtonCaptionAsCancelScan;
                    ScanButton.IsEnabled = true;
                    MessageDispField.Content = Properties.Resources.ApplicationStatusMessage11;
                    break;

                case ViewStatus.UploadBeginWait:
                    // アップロード開始
                    ChangeEnableAll(false);
                    MessageDispField.Content = Properties.Resources.ApplicationStatusMessage20;
                    break;

                case ViewStatus.UploadEndWait:
                    // アップロード動作中
                    ChangeEnableAll(false);
                    MessageDispField.Content = Properties.Resources.ApplicationStatusMessage21;
                    break;

                case ViewStatus.CancelBeginWait:
                    // キャンセル開始
                    ChangeEnableAll(false);
                    MessageDispField.Content = Properties.Resources.ApplicationStatusMessage12;
                    break;

                case ViewStatus.CancelEndWait:
                    // キャンセル動作中
                    ChangeEnableAll(false);
                    MessageDispField.Content = Properties.Resources.ApplicationStatusMessage13;
                    break;

                case ViewStatus.ResultWait:
                    // スキャン結果待ち
                    ChangeEnableAll(false);
                    MessageDispField.Content = Properties.Resources.ApplicationStatusMessage14;
                    break;
            }
            // Read before the assignment so WebConnected fires only on the move out of
            // WebConnecting. For example, WebConnecting to WebDataLoading raises it, but
            // WebDataLoading to ScanReady does not.
            var bFirst = CurrentStatus == ViewStatus.WebConnecting;
            CurrentStatus = status;

            if (bFirst)
                if (WebConnected != null) WebConnected(this, null);
        }

        /// <summary>
        /// Only these controls are switched by ChangeEnableAll; OldSrcChkBox and IsSharedOption are
        /// not in the list and keep whatever state they have.
        /// </summary>
        private UIElement[] GetEnableChangeableControls()
        {
            return new UIElement[]
            {
                FindWordEditField,      // 所有者検索テキスト
                FindClearButton,        // 所有者検索クリアボタン
                FindButton,             // 所有者検索ボタン
                SyncButton,             // 同期ボタン
                ChangeViewButton,       // 表示モードを変更ボタン
                TeamListView,           // チーム一覧
                MemberListView,         // 所有者一覧
                Tag1EditField,          // タグ1
                Tag2EditField,          // タグ2
                Tag3EditField,          // タグ3

                ScanButton,             // スキャン実行ボタン
            };
        }

        private void ChangeEnableAll( bool enable )
        {
            foreach( var element in GetEnableChangeableControls() )
                element.IsEnabled = enable;
        }

        //
        // 所有者一覧制御
        //
        private void TeamListViewTeamSelectChanged(object sender, TeamListSelectChangeEventArgs e)
        {
            // Stored before forwarding so handlers of TeamSelectChanged can already read the new
            // CurrentTeamId.
            CurrentTeamId = e.Id;
            if (TeamSelectChanged != null) TeamSelectChanged(this, e);
        }

        private void MemberListViewMemberSelectChanged(object sender, MemberListSelectChangeEventArgs e)
        {
            // Forwarded as is; the owner shown is not changed here, so the host has to call
            // UpdateOwnerInfo to move between OwnerSelectWait and ScanReady.
            if (MemberSelectChanged != null) MemberSelectChanged(this, e);
        }

        /// <summary>
        /// リスト内最下部に到達した際のイベント
        /// </summary>
        /// <param name="sender"></param>
        private void MemberListViewScrolledToBottom(object sender)
        {
            if (ScrolledToMemberListBottom != null) ScrolledToMemberListBottom(this);
        }

        /// <summary>
        /// 指定した所有者IDが現在一覧に存在する場合は選択状態にする
        /// </summary>
        /// <param name="ownerId"></param>
        /// <returns></returns>
        public bool ChangeSelectMemberOnCurrentListIfExist(long ownerId)
        {
            int newIndex = MemberListView.GetListIndexOfMemberId(ownerId);
            // The index is passed on even when it is negative because the member was not found;
            // the return value reports only whether it was found.
            MemberListView.ChangeSelectedIndex(newIndex);
            return newIndex >= 0;
        }

        //
        // 設定制御
        //
        public void UpdateOwnerInfo(string ownerName = null, long ownerId = 0)
        {
            // A null or empty name counts as no owner; the resource text is shown instead, and
            // ownerId keeps its default of 0.
            bool noSelect = string.IsNullOrEmpty(ownerName);
            if (noSelect)
                ownerName = Properties.Resources.ItemTextAsOwnerNotSelect;

            // All updates run on the UI thread, because DispatchUIThread hands them to the
            // Dispatcher when called from another thread.
            DispatchUIThread(() =>
            {
                CurrentOwnerId = ownerId;
                CurrentOwnerName = ownerName;
                OwnerNameDispField.Content = Utility.GetWpfUnderscoreEscapeString(CurrentOwnerName);
                // The status changes only while an owner state is active, so calls during a scan
                // or upload leave the status alone. For example, in ScanReady a call with no
                // arguments moves to OwnerSelectWait and disables the scan button.
                if (CurrentStatus == ViewStatus.OwnerSelectWait || CurrentStatus == ViewStatus.ScanReady)
                    ChangeStatus(noSelect ? ViewStatus.OwnerSelectWait : ViewStatus.ScanReady);
            });
        }

        private void ChangeViewButton_Click(object sender, RoutedEventArgs e)
        {
            if (ChangeViewRequested != null) ChangeViewRequested(this, null);
        }

        public string GetTags()
        {
            // Tags are trimmed, blank ones are skipped and the rest joined with CRLF. For example,
            // " a ", "" and "b" give "a\r\nb", and three blank fields give "".
            List<string> tagList = new List<string>();
            tagList.Add(Tag1EditField.Text);
            tagList.Add(Tag2EditField.Text);
            tagList.Add(Tag3EditField.Text);
            string tags = "";
            foreach (string tag in tagList)
            {
                string tmp = tag.Trim();
                if (!String.IsNullOrEmpty(tmp))
                {
                    tags += "\r\n" + tmp;
                }
            }
            // True whenever at least one tag was added; the leading CRLF in front of the first tag
            // is removed.
            if (tags.Length >= "\r\n".Length)
            {
                tags = tags.Substring("\r\n".Length);
            }

            return tags;
        }
        public void ClearTagsText()
        {
            Tag1EditField.Text = string.Empty;
            Tag2EditField.Text = string.Empty;
            Tag3EditField.Text = string.Empty;
        }

        public void SetTeams(Web.Teams teams)
        {
            TeamListView.SetTeams(teams);
        }

        public void SelectFirstTeam()
        {
            // Clearing the selection first means that picking an index that is already selected
            // still changes the selection and raises TeamSelectChanged.
            TeamListView.ChangeSelectedIndex(-1);
            TeamListView.SelectFirstTeam();
        }
        public void SelectLastTeam()
        {
            TeamListView.ChangeSelectedIndex(-1);
            TeamListView.SelectLastTeam();
        }
        public void ReSelectTeam()
        {
            // Raises TeamSelectChanged again for the current team so the host reloads its members.
            TeamListView.ReSelect();
        }

        public void SetMembers(Web.Members members)
        {
            MemberListView.SetMembers(members);
        }
        public void AddMembers(Web.Members members)
        {
            MemberListView.addMembers(members);
        }
        public bool HasMembers
        {
            get
            {
                return MemberListView.HasMembers;
            }
        }

        public bool SelectTeam(long teamID)
        {
            return TeamListView.SelectTeam(teamID);
        }

        /// <summary>
        /// Resets owner, tags, member selection and the two check boxes to their defaults;
        /// resetting the owner can also move the status from ScanReady to OwnerSelectWait.
        /// </summary>
        public void InitUploadOption()
        {
            UpdateOwnerInfo();
            ClearTagsText();
            MemberListView.UnSelectAllList();

            OldSrcChkBox.IsChecked = false;
            IsSharedOption.IsChecked = true;
        }
        public void InitScanViewStatus()
        {
            // Changes only the property, not the controls. The next ChangeStatus call to a
            // different status raises WebConnected again.
            CurrentStatus = ViewStatus.WebConnecting;
        }
    }
}

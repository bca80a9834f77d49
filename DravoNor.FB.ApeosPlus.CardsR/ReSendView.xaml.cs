/*
 * Shows queued upload items and reports the user's requests to go back, resend, or delete an item.
 * The owner fills the list through Refresh and marks or removes single items by ID. It also calls
 * ChangeStatus to lock the screen while an upload runs and unlock it afterwards. This view does
 * not act on these requests itself. It only re-raises them as ChangeViewRequested, ReSendRequested
 * and DeleteRequested.
 */
using DravoNor.FB.ApeosPlus.CardsR.Database;
using DravoNor.FB.ApeosPlus.CardsR.Properties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// 再送信画面
    /// </summary>
    public partial class ReSendView : UserControl
    {
        /// <summary>
        /// UploadBeginWait leaves the list and buttons usable; UploadEndWait disables them and
        /// shows a waiting message until the owner switches back.
        /// </summary>
        public enum ViewStatus
        {
            //アップロードを開始してよい状態
            UploadBeginWait,
            //アップロードが終わるまでは操作をしない状態
            UploadEndWait
        }

        /// <summary>
        /// 現在の表示状態
        /// </summary>
        public ViewStatus CurrentStatus
        {
            // Only ChangeStatus sets this, so it reflects the last requested state rather than the
            // actual enabled state of the controls.
            get;
            private set;
        }

        /// <summary>
        /// ヘッドコントロール側で、別の画面に遷移するように要求があった時に発生します。
        /// </summary>
        public event EventHandler ChangeViewRequested;

        /// <summary>
        /// 再送信が要求された時に発生します。
        /// </summary>
        public event EventHandler ReSendRequested;

        /// <summary>
        /// Carries the list view's own UploadDataEventArgs through unchanged, with this view
        /// substituted as sender.
        /// </summary>
        public event UploadDataEventHandler DeleteRequested;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public ReSendView()
        {
            InitializeComponent();
            this.GoBackButton.Click += new RoutedEventHandler(GoBackButton_Click);
            this.ReSendButton.Click += new RoutedEventHandler(ReSendButton_Click);
            // Delete requests come from the list view rather than a button here, and are forwarded
            // by UploadDataListView_DeleteRequested.
            this.UploadDataListView.DeleteRequested += new UploadDataEventHandler(UploadDataListView_DeleteRequested);
        }

        /// <summary>
        /// アップロードデータリストビューに一つでも項目があるならtrue
        /// </summary>
        public bool HasUploadData
        {
            get
            {
                return this.UploadDataListView.HasUploadData;
            }
        }

        /// <summary>
        /// UI表示状態のリフレッシュ
        /// </summary>
        /// <param name="uploadDatas"></param>
        public void Refresh(List<UploadData> uploadDatas)
        {
            // The list is cleared first, so each call replaces the display; a null list therefore
            // leaves it empty rather than unchanged.
            this.UploadDataListView.Clear();

            if(uploadDatas == null)
            {
                return;
            }

            foreach(var uploadData in uploadDatas)
            {
                // Each item is keyed by its Id, which later calls to SetNowUploading and Remove
                // use to find it.
                this.UploadDataListView.Add(uploadData.Id, uploadData.ForeImage, uploadData.BackImage, uploadData.StatusDesc, uploadData.OwnerName);
            }
        }

        /// <summary>
        /// 指定のリストビューの要素をアップロード中にする
        /// </summary>
        /// <param name="uploadDataId"></param>
        public void SetNowUploading(long uploadDataId)
        {
            // Only the displayed status text changes; the item stays in the list until Remove is
            // called with the same ID.
            this.UploadDataListView.UpdateStatus(uploadDataId, Properties.Resources.UploadStatusMessage01);
        }

        /// <summary>
        /// 指定アップロードデータを画面表示から削除
        /// </summary>
        /// <param name="uploadDataId"></param>
        public void Remove(long uploadDataId)
        {
            this.UploadDataListView.Remove(uploadDataId);
        }


        /// <summary>
        /// 表示状態の変更
        /// </summary>
        /// <param name="status"></param>
        public void ChangeStatus(ViewStatus status)
        {
            switch(status)
            {
                case ViewStatus.UploadBeginWait:
                    // Re-enabling covers the list as well as both buttons, so deletes are possible
                    // again once the upload finishes.
                    ChangeEnableAll(true);
                    this.MessageDispField.Content = "";
                    break;
                case ViewStatus.UploadEndWait:
                    ChangeEnableAll(false);
                    this.MessageDispField.Content = Properties.Resources.ApplicationStatusMessage21;
                    break;
            }
            // A value outside the two named states matches no case; it changes no controls or
            // message but is still stored here.
            this.CurrentStatus = status;
        }

        /// <summary>
        /// アップロードをしているか否かで、Enableを切り替えるコントロールの配列を取得
        /// </summary>
        /// <returns></returns>
        private UIElement[] GetEnableChangeableControls()
        {
            // The list view is included so that delete requests cannot be made from it while an
            // upload is running.
            return new UIElement[] { this.UploadDataListView, this.ReSendButton, this.GoBackButton };
        }

        /// <summary>
        /// アップロードをしているか否かに応じて、各コントロールのEnable設定
        /// </summary>
        /// <param name="enable"></param>
        private void ChangeEnableAll(bool enable)
        {
            foreach(var control in this.GetEnableChangeableControls())
            {
                control.IsEnabled = enable;
            }
        }

        /// <summary>
        /// 戻るボタン押下時のイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GoBackButton_Click(object sender, RoutedEventArgs e)
        {
            //ヘッドコントロール側で、別の画面に遷移するように要求があった時に発生するイベントを発生させる。
            if (this.ChangeViewRequested != null)
            {
                // EventArgs is null; the owner decides which screen to show next.
                this.ChangeViewRequested(this, null);
            }
        }

        /// <summary>
        /// 再送信ボタンクリック時のイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReSendButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ReSendRequested != null)
            {
                this.ReSendRequested(this, null);
            }
        }

        /// <summary>
        /// Handlers receive this view as sender, not the inner list view, along with the original
        /// event data.
        /// </summary>
        private void UploadDataListView_DeleteRequested(object sender, UploadDataEventArgs e)
        {
            if(this.DeleteRequested != null)
            {
                this.DeleteRequested(this, e);
            }
        }
    }
}

/*
 * Settings screen that shows whether a refresh token is stored and switches where member
 * information is read from. Refresh reads the token and shows its last five characters. It then
 * selects the combo box index that matches the MemberReadCache setting. When the user changes the
 * selection while the view is visible, the handler updates MemberReadCache and saves it only if
 * the value differs. The clear button asks for confirmation and, on OK, raises
 * DeleteAuthTokenRequested for the owner to remove the token.
 */
using DravoNor.FB.ApeosPlus.CardsR.Database;
using DravoNor.FB.ApeosPlus.CardsR.Properties;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// 設定画面
    /// </summary>
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// ヘッドコントロール側で、別の画面に遷移するように要求があった時に発生します。
        /// </summary>
        public event EventHandler ChangeViewRequested;
        /// <summary>
        /// Raised with null EventArgs only after the user confirms with OK; this view does not
        /// delete the token itself.
        /// </summary>
        public event EventHandler DeleteAuthTokenRequested;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
            this.GoBackButton.Click += new RoutedEventHandler(GoBackButton_Click);
            this.GetInfoSelectBox.SelectionChanged += new SelectionChangedEventHandler(this.Changed_getInfoSelected);
            this.ClearAppOwnerButton.Click += new RoutedEventHandler(this.Click_ClearAppOwnerButton);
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
                this.ChangeViewRequested(this, null);
            }
        }

        /// <summary>
        /// アプリ管理者認証クリアボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_ClearAppOwnerButton(object sender, RoutedEventArgs e)
        {
            // ShowConfirmDialog returns true when the user did not press OK, so the negation means
            // OK was chosen.
            if (!this.ShowConfirmDialog(Properties.Resources.DeleteAuthTokenMessage))
            {
                App.PutOpeLog("利用者登録のクリアのポップアップ：[OK]が選択されました");
                if (this.DeleteAuthTokenRequested != null)
                {
                    this.DeleteAuthTokenRequested(this, null);
                }
            }
            else
            {
                App.PutOpeLog("利用者登録のクリアのポップアップ：[キャンセル]が選択されました");
            }
        }

        /// <summary>
        /// 会員情報取得方法が切り替わったときのイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Changed_getInfoSelected(object sender, RoutedEventArgs e)
        {
            // The setting is read before the visibility check, but it is only compared after the
            // check passes.
            var currentValue = Properties.Settings.Default.MemberReadCache;
            // この画面を開いて初めて動いた場合はスルーする。初期表示の際にこのメソッドが何回か読み込まれている
            if (this.Visibility != Visibility.Visible)
            {
                // Selection changes made while the view is hidden, such as during first display,
                // neither change nor save the setting.
                return;
            }
            var selectedIndex = this.GetInfoSelectBox.SelectedIndex;
            // CommandCardReader(オフライン優先)未選択状態で、当該機能が有効になっていた場合、無効にする
            var isSaveRequired = false;
            // Index 0 means MemberReadCache is false and index 1 means true; any other index, such
            // as -1 for no selection, changes nothing.
            if (selectedIndex == 0)
            {
                //会員情報データベースからの取得方式に切り替えた
                if (currentValue)
                {
                    isSaveRequired = true;
                    Properties.Settings.Default.MemberReadCache = false;
                }
            }
            // CommandCardReader(オフライン優先)選択状態で、当該機能が無効なら、有効にする
            if (selectedIndex == 1)
            {
                //CommandCardReaderのオフライン優先方式に切り替えた
                if (!currentValue)
                {
                    isSaveRequired = true;
                    Properties.Settings.Default.MemberReadCache = true;
                }
            }

            if(isSaveRequired)
            {
                // Save runs only when the value actually flipped, so reselecting the current
                // option writes nothing.
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// UI表示状態のリフレッシュ
        /// </summary>
        public void Refresh()
        {

            // The token is looked up in the common database on each refresh, so the screen
            // reflects the stored value at that moment.
            var token = SystemData.GetRefreshToken(App.CommonDatabaseFullPath);
            var s = "認証トークン(下5桁):";
            //認証トークンの下5桁を表示する
            var ownerName = "登録なし";
            if (!string.IsNullOrEmpty(token))
            {
                ownerName = "登録済み";
                for (int i = 0; i < token.Length; i++)
                {
                    // Appends characters from index Length-5 onward; for example an 8-character
                    // "abcdefgh" adds "defgh", and a 3-character token has a negative bound, so
                    // all 3 characters are added.
                    if (i >= token.Length - 5)
                    {
                        s += token[i].ToString();
                    }
                }
                this.ClearAppOwnerButton.Visibility = Visibility.Visible;
                this.AppOwner.Content = s;
            }
            else
            {
                // Hidden rather than Collapsed, so the button still takes up its layout space.
                this.ClearAppOwnerButton.Visibility = Visibility.Hidden;
                this.AppOwner.Content = "";
            }
            this.StatusOfAppOwnerSettings.Content = ownerName;
            if (Properties.Settings.Default.MemberReadCache)
            {
                // Setting SelectedIndex can raise SelectionChanged; if the view is visible, the
                // handler sees the setting already matching and saves nothing.
                this.GetInfoSelectBox.SelectedIndex = 1;
            }
            else
            {
                this.GetInfoSelectBox.SelectedIndex = 0;
            }
        }

        public bool ShowConfirmDialog(string confirmMessage, string title = null)
        {
            App.PutOpeLog("ポップアップメッセージ : {0}", confirmMessage);
            var result = MessageBox.Show(confirmMessage,
                title ?? Properties.Resources.DefaultPopupTitle,
                MessageBoxButton.OKCancel,
                MessageBoxImage.Exclamation, MessageBoxResult.Cancel);

            // MessageBoxResult.Cancel is the default button; closing the dialog also gives a
            // result other than OK, so this returns true.
            return result != MessageBoxResult.OK;
        }
    }
}

/*
 * Collects a user name and password for proxy authentication and signals when both are supplied.
 * The entry button rejects a user name or password that is empty or only whitespace. It shows the
 * error through SetMessage, which also writes non-empty text to the error log. Only when both
 * fields pass does it raise EntryClicked. BASIC and NTLM are the type strings this control offers
 * for naming the authentication scheme.
 */
using DravoNor.FB.ApeosPlus.CardsR.Properties;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// プロキシ認証のユーザー名とパスワードを入力するためのユーザーコントロール
    /// </summary>
    public partial class ProxyAuthEntry : UserControl
    {
        #region プロキシ認証タイプ
        /// <summary>
        /// BASIC認証のタイプ文字列
        /// </summary>
        public static string BASIC = "BASIC";
        /// <summary>
        /// NTLM認証のタイプ文字列
        /// </summary>
        public static string NTLM = "NTLM";
        #endregion

        /// <summary>
        /// Raised with null EventArgs after validation passes; listeners read UserName and Password
        /// from the control.
        /// </summary>
        public event EventHandler EntryClicked;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public ProxyAuthEntry()
        {
            InitializeComponent();

            // Unlike the other entry controls, the constructor does not call SetMessage(""), so
            // the label keeps whatever content its markup gives it.
            this.EntryButton.Click += new RoutedEventHandler(EntryButton_Click);
        }

        /// <summary>
        /// エラーメッセージを設定
        /// </summary>
        /// <param name="message"></param>
        public void SetMessage(string message)
        {
            if(!string.IsNullOrEmpty(message))
            {
                App.PutErrLog(message);
            }
            this.MessageDispField.Content = message;
        }

        /// <summary>
        /// ユーザー名を取得/設定
        /// </summary>
        public string UserName
        {
            get
            {
                return this.UserNameEditField.Text;
            }
            set
            {
                this.UserNameEditField.Text = value;
            }
        }

        /// <summary>
        /// パスワードを取得/設定
        /// </summary>
        public string Password
        {
            get
            {
                return this.PasswordEditField.Password;
            }
            set
            {
                this.PasswordEditField.Password = value;
            }
        }


        /// <summary>
        /// 登録ボタンクリック時のイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EntryButton_Click(object sender, RoutedEventArgs e)
        {
            // The Trim check makes whitespace-only input count as blank; for example "   " trims
            // to "" and is rejected.
            if (string.IsNullOrEmpty(this.UserName) || string.IsNullOrEmpty(this.UserName.Trim()))
            {
                // This message is a hard-coded literal, while the password message comes from the
                // resource file.
                this.SetMessage("ユーザー名を入力してください");
                return;
            }
            // The password gets the same whitespace-only rejection, which is stricter than the
            // other entry controls.
            if (string.IsNullOrEmpty(this.Password) || string.IsNullOrEmpty(this.Password.Trim()))
            {
                this.SetMessage(Properties.Resources.BlankPasswordMessage);
                return;
            }
            if (this.EntryClicked != null)
            {
                this.EntryClicked(this, null);
            }
        }
    }
}

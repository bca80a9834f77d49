/*
 * Collects an email address and password and tells a listener when both have been filled in. The
 * entry button's handler checks the email first and then the password. It stops at the first blank
 * field and shows that error through SetMessage. Only when both fields pass does it raise
 * EntryClicked. The listener then reads Email and Password back from this control.
 */
using DravoNor.FB.ApeosPlus.CardsR.Properties;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// 管理的アップロード操作画面のEMailとパスワードを入力するためのユーザーコントロール
    /// </summary>
    public partial class AdminEntry : UserControl
    {
        /// <summary>
        /// Raised with null EventArgs, so handlers must not read e and should take the field values
        /// from the properties.
        /// </summary>
        public event EventHandler EntryClicked;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public AdminEntry()
        {
            InitializeComponent();

            this.EntryButton.Click += new RoutedEventHandler(EntryButton_Click);

            // Passing an empty string clears the message label without writing anything to the
            // error log.
            this.SetMessage("");
        }

        /// <summary>
        /// EMailを取得/設定
        /// </summary>
        public string Email
        {
            get
            {
                return this.EMailEditField.Text;
            }
            set
            {
                this.EMailEditField.Text = value;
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
        /// エラーメッセージを設定
        /// </summary>
        /// <param name="message"></param>
        public void SetMessage(string message)
        {
            // Only non-empty messages are logged, so clearing the label with "" or null leaves no
            // log entry.
            if(!string.IsNullOrEmpty(message))
            {
                App.PutErrLog(message);
            }
            this.MessageDispField.Content = message;
        }

        /// <summary>
        /// 登録ボタンクリック時のイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EntryButton_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only input is not empty, so it passes this check; only null or "" is
            // rejected.
            if(string.IsNullOrEmpty(this.Email))
            {
                this.SetMessage(Properties.Resources.BlankEmailMessage);
                return;
            }
            if(string.IsNullOrEmpty(this.Password))
            {
                this.SetMessage(Properties.Resources.BlankPasswordMessage);
                return;
            }
            if(this.EntryClicked != null)
            {
                this.EntryClicked(this, null);
            }
        }
    }
}

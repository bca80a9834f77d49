/*
 * Collects an email address and password for a card whose ID is shown read-only, and reports the
 * user's choice to listeners. The entry button validates email, then password, and raises
 * EntryClicked only when both are non-empty. Otherwise it shows the first error through
 * SetMessage, which also writes non-empty messages to the error log. The cancel and close buttons
 * both lead to CancelClicked, so listeners see a single cancel path.
 */
using DravoNor.FB.ApeosPlus.CardsR.Properties;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// Felica認証でメールアドレスとパスワードを入力するためのユーザーコントロール
    /// </summary>
    public partial class FelicaEntry : UserControl
    {
        /// <summary>
        /// Both events are raised with null EventArgs; the card ID and credentials are read from
        /// this control's properties.
        /// </summary>
        public event EventHandler EntryClicked;
        public event EventHandler CancelClicked;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public FelicaEntry()
        {
            InitializeComponent();

            this.EntryButton.Click += new RoutedEventHandler(EntryButton_Click);
            this.CancelButton.Click += new RoutedEventHandler(CancelButton_Click);
            // The close button shares the cancel handler, so closing is reported exactly like
            // cancelling.
            this.CloseButton.Click += new RoutedEventHandler(CancelButton_Click);
            this.SetMessage("");
        }

        /// <summary>
        /// IDを取得/設定
        /// </summary>
        public string CardId
        {
            get
            {
                // The cast requires the label's Content to be a string or null; any other content
                // type throws InvalidCastException.
                return (string)this.CardIdDispField.Content;
            }
            set
            {
                this.CardIdDispField.Content = value;
            }
        }

        /// <summary>
        /// メールアドレスを取得/設定
        /// </summary>
        public string Email
        {
            get
            {
                return this.EmailEditField.Text;
            }
            set
            {
                this.EmailEditField.Text = value;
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
        /// Shows the message in the label and logs it only when it is non-empty, so SetMessage("")
        /// clears the display silently.
        /// </summary>
        public void SetMessage(string message)
        {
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
            // Fields are checked in order and the first blank one wins; if both are empty, only
            // the email message is shown.
            if (string.IsNullOrEmpty(this.Email))
            {
                this.SetMessage(Properties.Resources.BlankEmailMessage);
                return;
            }
            if (string.IsNullOrEmpty(this.Password))
            {
                this.SetMessage(Properties.Resources.BlankPasswordMessage);
                return;
            }
            if (this.EntryClicked != null)
            {
                this.EntryClicked(this, null);
            }
        }

        /// <summary>
        /// キャンセルボタンクリック時のイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // A null check avoids a NullReferenceException when no handler is attached.
            if(this.CancelClicked != null)
            {
                this.CancelClicked(this, null);
            }
        }
    }
}

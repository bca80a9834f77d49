/*
 * A waiting display control whose label text callers replace through SetMessage.
 */
using System;
using System.Windows.Controls;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// WaitPlease.xaml の相互作用ロジック
    /// </summary>
    public partial class WaitPlease : UserControl {

        public WaitPlease() {
            InitializeComponent();
        }

        public void SetMessage(String message) {
            this.MessageDispField.Content = message;
        }
    }
}

using System;

namespace DravoNor.FB.ApeosPlus.CardsR.Scanner
{
    /// <summary>
    /// スキャナーマネージャーのイベントの引数
    /// </summary>
    public class ScannerEventArgs : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">イベントの内容を表すメッセージ</param>
        public ScannerEventArgs(string message)
        {
            Message = message;
        }

        /// <summary>
        /// イベントの内容を表すメッセージ
        /// </summary>
        public string Message { get; private set; }
    }
}

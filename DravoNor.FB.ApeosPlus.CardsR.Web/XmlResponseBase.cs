using System.Net;

namespace DravoNor.FB.ApeosPlus.CardsR.Web {
    /// <summary>
    /// 　クラウドサーバから受信したレスポンスデータのクラスを直列化するクラスの基底クラス
    /// </summary>
    public abstract class XmlResponseBase {
        /// <summary>
        /// 制御領域 ステータス
        /// </summary>
        public int Status { get; protected set; }

        /// <summary>
        /// 制御領域 メッセージステータス
        /// </summary>
        public int MessageStatus { get; protected set; }

        /// <summary>
        /// HttPレスポンスの状態
        /// </summary>
        public HttpStatusCode HttpStatusCode { get; protected internal set; }

        /// <summary>
        /// HttPリクエスト的な例外の状態
        /// </summary>
        public WebExceptionStatus WebExceptionStatusCode { get; protected internal set; }

        /// <summary>
        /// Webの状態が正常かを返します
        /// </summary>
        public bool HttpStatusIsOk {
            get {
                return HttpStatusCode == HttpStatusCode.OK;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public XmlResponseBase() {
            // Defaults to OK so that GetLastStatus returns the parsed Status unless a failing HTTP
            // code is set later.
            HttpStatusCode = HttpStatusCode.OK;
        }

        /// <summary>
        /// 保持しているStatusを返却します。
        /// Webの状態が正しくない場合は、 WebのStatusに-1を掛けた値を返却します。
        /// </summary>
        /// <returns>コード</returns>
        public int GetLastStatus() {
            if (HttpStatusIsOk) {
                return Status;
            }
            // The HTTP code is negated to mark it as a web failure rather than a Status value,
            // e.g. NotFound (404) gives -404.
            return (int)HttpStatusCode * (-1);
        }
    }
}

/*
 * Holds the status code, body text and any exception of one web request, and reports whether the
 * body starts with an XML declaration. The status and exception checks work on their own, but
 * IsXml is only set by calling Parse after Data is filled.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;

using System.Net;

using log4net;

namespace DravoNor.FB.ApeosPlus.CardsR.Web {
    /// <summary>
    /// Webリクエストの戻り値をモデル化する
    /// </summary>
    public class WebResultSet {

        /// <summary>
        /// Webリクエストのレスポンス
        /// </summary>
        public HttpStatusCode StatusCode { get; internal set; }

        /// <summary>
        /// Webリクエストのレスポンスが正常か？
        /// </summary>
        public bool HttpStatusIsOk {
            get {
                return StatusCode == HttpStatusCode.OK;
            }
        }

        /// <summary>
        /// Webリクエストのレスポンス データ
        /// </summary>
        public string Data { get; internal set; }

        /// <summary>
        /// Webリクエストのレスポンス 例外  Nullの場合は問題がない
        /// </summary>
        public Exception Exception { get; internal set; }

        /// <summary>
        /// 例外が存在する場合はTrueを返却します
        /// </summary>
        public bool HasException {
            get {
                return Exception != null;
            }
        }

        /// <summary>
        /// Webレスポンスが正常に受け取れていて
        /// 先頭のデータがXMLヘッダーかを示す
        /// </summary>
        public bool IsXml { get; private set; }

        /// <summary>
        /// 受け取れていて問題がなければ解析して、
        /// プロパティの内容を更新注
        /// </summary>
        public void Parse() {
            // Reset first, so a later call on blank or non-XML Data does not keep an earlier true.
            IsXml = false;
            // 受け取れていない場合は処理する必要なし
            if (string.IsNullOrWhiteSpace(Data)) {
                return;
            }

            // CRLF becomes LF before splitting, so the first line has no trailing carriage return;
            // for example, "<?xml version=\"1.0\"?>\r\n<a/>" gives "<?xml version=\"1.0\"?>" as
            // lines[0].
            var lines =
                Data.Replace("\r\n", "\n").
                    Split(new[] { '\n' });
            if (lines.Length == 0) {
                return;
            }

            // The pattern is not anchored, so a declaration after leading spaces on the first line
            // still matches.
            Regex regex = new Regex(@"\<\?xml.*\?\>");
            // XML宣言の１行目である場合はXMLである
            if (regex.IsMatch(lines[0])) {
                IsXml = true;
                return;
            }
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    }
}

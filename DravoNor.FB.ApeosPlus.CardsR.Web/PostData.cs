/*
 * Collects FormData entries and sends them either as one JSON object or as a multipart body,
 * depending on whether SetTypeIsJson was called. For multipart, FetchSendBytes works as a
 * pull-style iterator: each call returns the next chunk, either a boundary line or a piece of the
 * current part, and it returns null at the end. currentFormIndex and isRequiredBoundary act as the
 * shared cursor, and ResetFetchPointer rewinds that cursor and every part. In JSON mode,
 * GetSendBytesJsonData returns the whole body as one array, and GetSendSize counts that array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DravoNor.FB.ApeosPlus.CardsR.Web {
    /// <summary>POST通信データ</summary>
    internal class PostData {
        /// <summary>文字コード</summary>
        public static readonly Encoding Encoder = Encoding.UTF8;
        /// <summary>POSTフォームデータ</summary>
        public readonly List<FormData> FormDatas;
        /// <summary>送信中のフォーム位置</summary>
        private int currentFormIndex;
        /// <summary>バウンダリー値</summary>
        public string Boundary { get; private set; }
        /// <summary>Jsonかどうか</summary>
        public bool IsJson { get; private set; }
        /// <summary>次にバウンダリー送信が必要かどうか</summary>
        private bool isRequiredBoundary = true;


        /// <summary>コンストラクタ</summary>
        public PostData() {
            this.FormDatas = new List<FormData>();
            // The boundary is the millisecond tick count written as decimal text, and it stays
            // fixed for the life of this object.
            this.Boundary = Environment.TickCount.ToString();
            this.IsJson = false;
        }


        /// <summary>Keyと対応したフォームデータを登録</summary>
        /// <param name="name">項目名</param>
        /// <param name="data">データ。string,FileInfo,FormData[]のいずれか</param>
        public void AddData(string name, object data) {
            FormDatas.Add(new FormData(name, data));
        }


        /// <summary>カスタムJson形式にする</summary>
        public void SetTypeIsJson() {
            this.IsJson = true;
        }

        /// <summary>送信コンテンツタイプを取得</summary>
        public string GetContentType() {
            if(IsJson) {
                return string.Format("application/json; charset=utf8");
            } else {
                // Only multipart needs the boundary in the header; the body lines add the leading
                // "--" themselves.
                return string.Format("multipart/form-data; boundary={0}", Boundary);
            }
        }

        /// <summary>送信テキスト用のバウンダリーを取得</summary>
        /// <returns>送信テキスト用のバウンダリー</returns>
        public string GetSendTextBoundary(bool isTerminate = false) {
            // For boundary 12345 this gives "--12345\r\n", or "--12345--\r\n" for the closing
            // line.
            return string.Format("--{0}{1}\r\n", Boundary, isTerminate ? "--" : "");
        }

        /// <summary>設定されたデータのJSON文字列化</summary>
        /// <returns>設定されたデータを表したJSON形式の文字列</returns>
        public string ToJson() {
            string json = "";
            foreach(FormData subdata in FormDatas) {
                json += ", " + subdata.ToJson();
            }
            if(json.Length > 0) {
                json = json.Substring(2);
            }
            // For example, a FelicaRequest whose FelicaId is "01" and which is not in entry mode
            // produces { "IDm" : "01" } followed by CRLF, and no entries produce "{  }" plus CRLF.
            json = "{ " + json + " }\r\n";
            return json;
        }
        /// <summary>送信されるバイト数を取得</summary>
        /// <returns>送信されるバイト数</returns>
        public long GetSendSize() {
            if(IsJson) {
                return GetSendSizeJsonData();
            } else {
                long bytes = 0;
                foreach(FormData formdata in FormDatas) {
                    // Each part is counted with one boundary line in front of it, matching
                    // FetchSendBytes; with boundary 12345 that line is 9 bytes, and the closing
                    // line is 11 bytes.
                    bytes += GetSendSizeBoundary();
                    bytes += formdata.GetSendSize();
                }
                // With no parts nothing is sent and the size is 0; FetchSendBytes also returns the
                // closing boundary only after at least one part has been sent.
                if(bytes > 0) { //バウンダリー終端はデータ送信があるときのみ必要
                    bytes += GetSendSizeBoundary(true);
                }
                return bytes;
            }
        }
        /// <summary>フォームバウンダリーの送信される予定のバイト数</summary>
        /// <param name="isEnd">バウンダリー終端かどうか</param>
        /// <returns>送信される予定のバイト数</returns>
        public long GetSendSizeBoundary(bool isEnd = false) {
            return Encoder.GetByteCount(GetSendTextBoundary(isEnd));
        }
        /// <summary>送信データの送信される予定のバイト数</summary>
        /// <returns>フォームデータの送信される予定のバイト数</returns>
        public long GetSendSizeJsonData() {
            return Encoder.GetByteCount(ToJson());
        }


        /// <summary>送信バイトを取得(フォームバウンダリー)</summary>
        /// <param name="isEnd">バウンダリー終端かどうか</param>
        /// <returns>送信バイト</returns>
        public byte[] GetSendBytesBoundary(bool isEnd = false) {
            return Encoder.GetBytes(GetSendTextBoundary(isEnd));
        }
        /// <summary>送信バイトを取得(JSONデータ)</summary>
        /// <returns>送信バイト</returns>
        public byte[] GetSendBytesJsonData() {
            return Encoder.GetBytes(ToJson());
        }


        /// <summary>現在の送信位置を管理するポインターをリセット</summary>
        public void ResetFetchPointer() {
            // A first pass needs no reset, because the cursor already starts here. A second pass
            // does: after the closing boundary, FetchSendBytes keeps returning null until this is
            // called.
            currentFormIndex = 0;
            isRequiredBoundary = true;
            foreach(FormData formdata in FormDatas) { //フォームの送信をリセット
                formdata.ResetFetchPhase();
            }
        }
        /// <summary>送信バイトを取得</summary>
        /// <returns>送信バイト、全て送信されていればnull</returns>
        public byte[] FetchSendBytes() {
            byte[] bytes = null;
            if(currentFormIndex < FormDatas.Count) { //未送信のフォームのデータが残っている
                if(isRequiredBoundary) { //バウンダリー区切りの直後ならバウンダリー送信
                    // The boundary is returned on its own, and the part's own fetching starts on
                    // the next call.
                    bytes = GetSendBytesBoundary();
                    isRequiredBoundary = false;
                } else { //通常のデータならそのまま送信
                    bytes = FormDatas[currentFormIndex].FetchSendBytes();
                    if(bytes == null) { //バウンダリー区切りへ移行、次フォームのデータ送信
                        currentFormIndex++;
                        isRequiredBoundary = true;
                        // When the current part is finished, this call moves straight on to the
                        // next part's boundary, or to the closing boundary after the last part, so
                        // no null is returned in between. The recursion goes only one level deep.
                        bytes = FetchSendBytes(); //再帰で送信データ取得
                    }
                }
            } else if(isRequiredBoundary && FormDatas.Count > 0) { //末尾は終端バウンダリー送信
                // Clearing the flag means the closing line is sent once, and every later call
                // returns null.
                bytes = GetSendBytesBoundary(true);
                isRequiredBoundary = false;
            }
            return bytes;
        }
    }
}

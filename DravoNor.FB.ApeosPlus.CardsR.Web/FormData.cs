/*
 * Represents one named form entry whose value is text, a file or a nested array of entries, and
 * produces it either as a JSON fragment or as a multipart part. For multipart, a small phase
 * machine (head, data, foot, complete) lets the caller pull the part piece by piece through
 * FetchSendBytes until it returns null. A file is streamed in 64 KB chunks, and its stream stays
 * open between calls. GetSendSize predicts the same byte count without reading the file, and
 * ResetFetchPhase closes any open stream and rewinds to the head so the part can be produced
 * again.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace DravoNor.FB.ApeosPlus.CardsR.Web {
    /// <summary>POSTフォームデータ</summary>
    internal class FormData {
        /// <summary>文字コード</summary>
        public static readonly Encoding Encoder = Encoding.UTF8;
        /// <summary>項目名</summary>
        public string Name { get; private set; }
        /// <summary>内容。string,FileInfo,FormData[]のいずれか</summary>
        public object Data { get; private set; }


        /// <summary>ファイルデータかどうか</summary>
        public bool IsFileData { get { return Data is FileInfo; } }
        /// <summary>サブフォームデータかどうか</summary>
        public bool IsSubFormData { get { return Data is FormData[]; } }


        /// <summary>テキスト内容</summary>
        public string TextData { get { return Data.ToString(); } }
        /// <summary>ファイル内容。IsFileDataではない場合は例外注意</summary>
        public FileInfo FileData { get { return (FileInfo)Data; } }
        /// <summary>ファイルストリーム</summary>
        public FileStream FileStream { get; private set; }
        /// <summary>ファイルが開かれているかどうか</summary>
        public bool IsFileOpened { get { return (FileStream != null); } }
        /// <summary>サブフォーム内容。IsSubFormDataではない場合は例外注意</summary>
        public FormData[] SubFormData { get { return (FormData[])Data; } }


        /// <summary>データ取得フェーズ</summary>
        public enum FetchPhase {
            /// <summary>ヘッダーを取得</summary>
            HeadPart,
            /// <summary>データを取得</summary>
            DataPart,
            /// <summary>フッターを取得</summary>
            FootPart,
            /// <summary>取得完了</summary>
            Complete
        }
        /// <summary>現在のデータ取得フェーズ</summary>
        public FetchPhase CurrentFetchPhase { get; private set; }


        /// <summary>コンストラクタ</summary>
        /// <param name="name">項目名</param>
        /// <param name="data">データ。string,FileInfo,FormData[]のいずれか</param>
        public FormData(string name, object data) {
            this.Name = name;
            this.Data = data;
            // Each new entry starts at the head phase, so the first fetch returns the part header.
            this.CurrentFetchPhase = FetchPhase.HeadPart;
        }


        /// <summary>送信テキスト用のヘッダーを取得</summary>
        /// <returns>送信テキスト用のヘッダー</returns>
        public string GetSendTextHeadPart() {
            string bodyText;
            if(IsFileData) { //ファイルデータの場合はファイル名を表すContent-Dispositionを付与 
                // For a file part the filename comes from FileInfo.Name, which is the name without
                // its directory, and the body is declared as raw binary; in both branches the
                // trailing blank line ends the header.
                bodyText = string.Format(
                    "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: binary\r\n\r\n",
                    Name, FileData.Name);
            } else { //通常の送信データの場合はそのままのフォーマット
                bodyText = string.Format("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n", Name);
            }
            return bodyText;
        }
        /// <summary>送信テキスト用のフッターを取得</summary>
        /// <returns>送信テキスト用のフッター</returns>
        public string GetSendTextFootPart() {
            // This CRLF separates the part's data from the boundary line that follows it.
            return "\r\n";
        }

        /// <summary>送信されるバイト数を取得</summary>
        /// <returns>送信されるバイト数</returns>
        public long GetSendSize() {
            // The sum matches what FetchSendBytes yields over one full pass, so the body length is
            // known before any file is read.
            return GetSendSizeHeadPart() + GetSendSizeDataPart() + GetSendSizeFootPart();
        }
        /// <summary>フォームヘッダーの送信される予定のバイト数</summary>
        /// <returns>フォームヘッダーの送信される予定のバイト数</returns>
        public long GetSendSizeHeadPart() {
            return Encoder.GetByteCount(GetSendTextHeadPart());
        }
        /// <summary>送信データの送信される予定のバイト数</summary>
        /// <returns>送信データの送信される予定のバイト数</returns>
        public long GetSendSizeDataPart() {
            if(IsFileData) {
                // FileInfo.Length takes the size from the file system without opening the file, so
                // the count reflects the file as it is at the moment of this call.
                return FileData.Length; //ファイルサイズは直接取得
            } else {
                // This counts UTF-8 bytes, not characters: for example, the text "あ" is one
                // character but three bytes.
                return Encoder.GetByteCount(TextData); //テキストはデータに合わせて計算
            }
        }
        /// <summary>フォームフッターの送信される予定のバイト数</summary>
        /// <returns>フォームフッターの送信される予定のバイト数</returns>
        public long GetSendSizeFootPart() {
            return Encoder.GetByteCount(GetSendTextFootPart());
        }

        /// <summary>データ取得フェーズをリセット</summary>
        public void ResetFetchPhase() {
            //ファイルは閉じておかないといけない
            CloseFileStream();
            // A stream left open would be reused from its current position on the next pass,
            // because the data fetch opens a file only when no stream exists yet.
            this.CurrentFetchPhase = FetchPhase.HeadPart;
        }


        /// <summary>現在のデータ取得フェーズを次のフェーズに進める</summary>
        private void NextFetchPhase() {
            // Complete has no case, so calling this after the part is finished leaves the phase at
            // Complete.
            switch(CurrentFetchPhase) {
                case FetchPhase.HeadPart:
                    CurrentFetchPhase = FetchPhase.DataPart;
                    break;
                case FetchPhase.DataPart:
                    CurrentFetchPhase = FetchPhase.FootPart;
                    break;
                case FetchPhase.FootPart:
                    CurrentFetchPhase = FetchPhase.Complete;
                    break;
            }
        }


        /// <summary>送信バイトを取得</summary>
        /// <returns>送信バイト、全て送信されていればnull</returns>
        public byte[] FetchSendBytes() {
            // The checks fall through in order, so when a phase yields null the next phase is
            // tried in the same call. For example, a file whose last chunk was already returned
            // gives its footer on the next call rather than null. An empty text gives an empty
            // array, not null. Null comes back only once the phase is Complete.
            byte[] bytes = null;
            if(CurrentFetchPhase == FetchPhase.HeadPart) {
                bytes = FetchSendBytesHeadPart();
            }
            if(bytes == null && CurrentFetchPhase == FetchPhase.DataPart) {
                bytes = FetchSendBytesDataPart();
            }
            if(bytes == null && CurrentFetchPhase == FetchPhase.FootPart) {
                bytes = FetchSendBytesFootPart();
            }
            return bytes;
        }
        /// <summary>送信バイトを取得(ヘッダー)</summary>
        /// <returns>送信バイト、全て送信されていればnull</returns>
        public byte[] FetchSendBytesHeadPart() {
            byte[] bytes = null;
            if(CurrentFetchPhase == FetchPhase.HeadPart) {
                bytes = Encoder.GetBytes(GetSendTextHeadPart());
                NextFetchPhase();
            }
            return bytes;
        }
        /// <summary>送信バイトを取得(データ)</summary>
        /// <returns>送信バイト、全て送信されていればnull</returns>
        public byte[] FetchSendBytesDataPart() {
            byte[] bytes = null;
            if(CurrentFetchPhase == FetchPhase.DataPart) {
                //テキストと違ってファイルの場合はストリーム経由
                if(IsFileData) {
                    // The stream is opened on the first data fetch and kept in FileStream across
                    // calls, so each call continues where the previous read stopped.
                    if(!IsFileOpened) {
                        OpenFileStream();
                    }
                    bytes = ReadFileStream();
                    // Only an end-of-file read returns null, so a file of exactly 64 KB takes two
                    // data fetches: one full chunk, then the empty read that closes the stream and
                    // moves on to the footer.
                    if(bytes == null) { //ファイルの終了を検知したらストリームを閉じる
                        CloseFileStream();
                        NextFetchPhase();
                    }
                } else {
                    bytes = Encoder.GetBytes(TextData);
                    // Text is encoded and returned whole in a single fetch.
                    NextFetchPhase(); //テキストなら(処理を分けやすくするため)すぐに次のフェーズに移行
                }
            }
            return bytes;
        }
        /// <summary>送信バイトを取得(フッター)</summary>
        /// <returns>送信バイト、全て送信されていればnull</returns>
        public byte[] FetchSendBytesFootPart() {
            byte[] bytes = null;
            if(CurrentFetchPhase == FetchPhase.FootPart) {
                bytes = Encoder.GetBytes(GetSendTextFootPart());
                NextFetchPhase();
            }
            return bytes;
        }


        /// <summary>ファイルストリームを開く</summary>
        private void OpenFileStream() {
            if(!IsFileData || IsFileOpened) {
                return;
            }
            // OpenRead opens the file read-only, so a missing file throws here during the data
            // fetch, not when the entry is created.
            this.FileStream = FileData.OpenRead();
        }
        /// <summary>ファイルストリームからデータを読み込む</summary>
        /// <returns>ファイル内容のバイト列、読み込みが終了時はnull</returns>
        private byte[] ReadFileStream() {
            byte[] buffer = new byte[64 * 1024]; //バッファサイズ(64kで決め打ち)
            // Read may return fewer bytes than the buffer holds; only 0 means the end of the
            // stream.
            int size = FileStream.Read(buffer, 0, buffer.Length);
            if(size == 0) { //読まれたバイト数が0=終端に到達
                return null;
            }
            //変な中身を送信しないように読まれたサイズ分だけ取る
            return buffer.ToList().GetRange(0, size).ToArray();
        }
        /// <summary>ファイルストリームを閉じる</summary>
        private void CloseFileStream() {
            if(!IsFileOpened) {
                return;
            }
            FileStream.Close();
            FileStream.Dispose();
            // Clearing the field is what makes IsFileOpened false, so a later pass opens the file
            // again from the start.
            this.FileStream = null;
        }


        /// <summary>データのJSON文字列化</summary>
        /// <returns>データを表したJSON形式の文字列</returns>
        public string ToJson() {
            string json = "";
            string valueStr = "";
            // Nested entries become a JSON object: each child's "name" : value pair is joined with
            // ", " and wrapped in braces, and an empty array gives "{  }".
            if(Data is FormData[]) { //サブフォームは再帰的に文字列化
                foreach(FormData subdata in (FormData[])Data) {
                    valueStr += ", " + subdata.ToJson();
                }
                if(valueStr.Length > 0) {
                    // Substring(2) drops the ", " that was added before the first child.
                    valueStr = valueStr.Substring(2);
                }
                valueStr = "{ " + valueStr + " }";
            } else if(Data is string) { //文字列
                // Backslashes are doubled before quotes are escaped, so the backslash added in
                // front of a quote is not doubled again; for example, a"b becomes "a\"b".
                valueStr = string.Format("\"{0}\"", ((string)Data).Replace("\\", "\\\\").Replace("\"", "\\\""));
            } else { //数値系
                // Any other value, such as the integers that MembersRequest passes, is written
                // with ToString and without quotes, for example 100.
                valueStr = Data.ToString();
            }
            json += string.Format("\"{0}\" : {1}", Name, valueStr);
            return json;
        }
    }
}

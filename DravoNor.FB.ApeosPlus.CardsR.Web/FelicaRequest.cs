/*
 * Holds a card ID and an optional e-mail and password, and turns them into a JSON PostData.
 * Setting either Email or Password switches the request into entry mode, which adds both of those
 * fields to the body.
 */
namespace DravoNor.FB.ApeosPlus.CardsR.Web {
    /// <summary>Felica認証リクエスト</summary>
    public class FelicaRequest {
        /// <summary>制御用FelicaID</summary>
        public string FelicaId { get; set; }
        /// <summary>管理用メールアドレス</summary>
        public string Email { get; set; }
        /// <summary>管理用パスワード</summary>
        public string Password { get; set; }
        /// <summary>新規登録モードかどうか</summary>
        public bool IsEntryMode { get { return (Email != null) || (Password != null); } }


        /// <summary>デフォルトコンストラクタ</summary>
        public FelicaRequest() {
            // FelicaId starts empty rather than null, while Email and Password start null, so a
            // fresh request is not in entry mode until one of them is assigned.
            this.FelicaId = "";
            this.Email = null;
            this.Password = null;
        }


        /// <summary>文字列化</summary>
        public override string ToString() {
            // The password text is never printed: a non-null password shows as three asterisks,
            // and a null one shows as empty.
            return string.Format("FelicaRequest:{{FelicaId<IDm>:{0},Email<PrimaryEmail>:{1},Password:{2},IsEntryMode:{3}}}",
                FelicaId, Email, (Password != null) ? "***" : null, IsEntryMode);
        }


        /// <summary>通信送信パラメータ</summary>
        /// <returns>通信送信パラメータ</returns>
        internal PostData GetPostData() {
            PostData data = new PostData();
            data.AddData("IDm", FelicaId);
            if(IsEntryMode) {
                //新規登録モードの場合は送信パラメータが増える
                data.AddData("PrimaryEmail", Email);
                data.AddData("Password", Password);
            }
            // Marking the data as JSON makes PostData build one JSON object from these entries
            // instead of a multipart body.
            data.SetTypeIsJson(); //JSON形式で送信
            return data;
        }
    }
}

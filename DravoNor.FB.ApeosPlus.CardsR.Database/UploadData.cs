namespace DravoNor.FB.ApeosPlus.CardsR.Database
{
    /// <summary>
    /// アップロード待ちの名刺1枚分(表面と裏面の画像)
    /// </summary>
    /// <remarks>
    /// Status -1:未送信、-2:送信中、0:送信済(削除される)、その他:送信失敗(未送信一覧で再送信を待つ)
    /// </remarks>
    public class UploadData : SqlData
    {
        #region 固定値の定義

        /// <summary>未送信</summary>
        private const int StatusNotSent = -1;

        /// <summary>送信中</summary>
        private const int StatusSending = -2;

        /// <summary>送信済</summary>
        private const int StatusSent = 0;

        #endregion

        #region プロパティ

        /// <summary>ステータス</summary>
        public int Status { get; set; }

        /// <summary>ステータスの説明</summary>
        public string StatusDesc { get; set; }

        /// <summary>所有者のID</summary>
        public long OwnerId { get; set; }

        /// <summary>所有者の名前</summary>
        public string OwnerName { get; set; }

        /// <summary>言語</summary>
        public int LanguageId { get; set; }

        /// <summary>公開範囲</summary>
        public int ShareId { get; set; }

        /// <summary>タグ(タブ区切り)</summary>
        public string Tags { get; set; }

        /// <summary>古い名刺か(1:古い)</summary>
        public int IsOldSrc { get; set; }

        /// <summary>表面の画像のパス</summary>
        public string ForeImage { get; set; }

        /// <summary>裏面の画像のパス</summary>
        public string BackImage { get; set; }

        /// <summary>送信開始日時</summary>
        public string SendBeginTimestamp { get; set; }

        /// <summary>送信終了日時</summary>
        public string SendEndTimestamp { get; set; }

        #endregion

        #region 検索条件

        /// <summary>未送信のデータだけを検索する</summary>
        public void SetCustomWhereForFirstUploadOnly()
        {
            SetCustomWhere("Status = @p0", StatusNotSent);
        }

        /// <summary>送信に失敗したデータだけを検索する</summary>
        public void SetCustomWhereForRetryUploadOnly()
        {
            SetCustomWhere("Status NOT IN (@p0, @p1, @p2)", StatusNotSent, StatusSending, StatusSent);
        }

        /// <summary>送信に失敗したデータと送信中のデータを検索する</summary>
        public void SetCustomWhereForRetryUploadWithNowUploading()
        {
            SetCustomWhere("Status NOT IN (@p0, @p1)", StatusNotSent, StatusSent);
        }

        #endregion
    }
}

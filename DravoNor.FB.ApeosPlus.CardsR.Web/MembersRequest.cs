/*
 * Describes a paged member-list query for one team and builds it as a JSON PostData. Paging
 * settings go into a nested MemberSortCondition object. A UserSearchCondition object is added only
 * when SearchText has non-whitespace content.
 */
using System;

namespace DravoNor.FB.ApeosPlus.CardsR.Web {
    /// <summary>ユーザー一覧取得リクエスト</summary>
    public class MembersRequest {
        /// <summary>取得対象チームID</summary>
        public long TeamId { get; set; }
        /// <summary>SearchTextは部分一致検索</summary>
        public string SearchText { get; set; }
        /// <summary>1回のリクエストで取得する上限数。初期値は100件</summary>
        public int LimitCount { get; set; }
        /// <summary>開始位置。0-n。ページング実装したいなら値 = ページ番号 × LimitCount</summary>
        public int StartIndex { get; set; }
        /// <summary>検索モード</summary>
        public bool IsSearchMode { get { return !string.IsNullOrWhiteSpace(SearchText); } }


        /// <summary>デフォルトコンストラクタ</summary>
        public MembersRequest() {
            // With these defaults the request asks for the first 100 members, and TeamId is sent
            // as -1 unless the caller sets it.
            this.TeamId = -1;
            this.SearchText = null;
            this.LimitCount = 100;
            this.StartIndex = 0;
        }


        /// <summary>文字列化</summary>
        public override string ToString() {
            return string.Format("MembersRequest:{{TeamId:{0},SearchText<SearchString>:{1},LimitCount<Size>:{2},StartIndex<Index>:{3}}}",
                TeamId, SearchText, LimitCount, StartIndex);
        }


        /// <summary>通信送信パラメータ</summary>
        /// <returns>通信送信パラメータ</returns>
        internal PostData GetPostData() {
            PostData data = new PostData();
            // TeamId is a long, so FormData.ToJson writes it as a bare number without quotes.
            data.AddData("TeamId", TeamId); //固定値 チーム指定
            data.AddData("AllCount", 1); //固定値 全員取得

            // The nested array serialises as an object; with the defaults it becomes
            // "MemberSortCondition" : { "UserAttrType" : 0, "Order" : "ascending", "Size" : 100,
            // "Index" : 0 }.
            FormData[] sortCond = new FormData[] {
                new FormData("UserAttrType", 0), //固定値 ソート条件
                new FormData("Order", "ascending"), //固定値 ソート順
                new FormData("Size", LimitCount), //取得個数
                new FormData("Index", StartIndex), //取得開始位置
            };
            data.AddData("MemberSortCondition", sortCond);

            // A search text made only of spaces counts as no search, so no search condition is
            // sent.
            if(IsSearchMode) { //名前検索条件
                FormData[] searchCond = new FormData[] {
                    new FormData("SearchCompare", 1), //固定値 部分一致検索
                    new FormData("SearchString", SearchText), //検索文字列
                    new FormData("UserSearchItemList", 0), //固定値 名前検索
                };
                data.AddData("UserSearchCondition", searchCond);
            }
            
            data.SetTypeIsJson();
            return data;
        }
    }
}

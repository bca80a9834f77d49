namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// MemberListSelectChangeEventのイベントデータを表すクラス
    /// </summary>
    public class MemberListSelectChangeEventArgs
    {
        /// <summary>
        /// 会員ID
        /// </summary>
        public long Id { get; private set; }
        /// <summary>
        /// 名前
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// イベントデータを表すインスタンスを生成
        /// </summary>
        public MemberListSelectChangeEventArgs(long id, string name)
        {
            // Setters are private, so handlers cannot change the values set at construction.
            Id = id;
            // Name is stored as passed, with no check for null or empty.
            Name = name;
        }
    }
}

namespace DravoNor.FB.ApeosPlus.CardsR.Felica
{
    /// <summary>
    /// カードリーダーから読み取ったカードの情報
    /// </summary>
    public class FelicaInfo
    {
        /// <summary>
        /// リーダーのシリアルナンバー
        /// </summary>
        public string ReaderSerialNumber { get; set; }

        /// <summary>
        /// カードのIDm(16進数)
        /// </summary>
        public string CardId { get; set; }
    }
}

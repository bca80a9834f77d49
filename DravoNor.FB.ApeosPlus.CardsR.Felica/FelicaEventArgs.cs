using System;

namespace DravoNor.FB.ApeosPlus.CardsR.Felica
{
    /// <summary>
    /// カードの検出・排出イベントの引数
    /// </summary>
    public class FelicaEventArgs : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="cardInfo">検出したカードの情報。排出時はnull</param>
        public FelicaEventArgs(FelicaInfo cardInfo)
        {
            CardInfo = cardInfo;
        }

        /// <summary>
        /// 検出したカードの情報。排出時はnull
        /// </summary>
        public FelicaInfo CardInfo { get; private set; }
    }
}

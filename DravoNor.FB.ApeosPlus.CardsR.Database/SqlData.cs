using System.Collections.Generic;

namespace DravoNor.FB.ApeosPlus.CardsR.Database
{
    /// <summary>
    /// SqlDataAccessorで読み書きするテーブルの行。クラス名がテーブル名、公開プロパティが列になる
    /// </summary>
    public abstract class SqlData
    {
        /// <summary>
        /// 行のID(Insertで採番)
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 検索条件(WHERE句)。nullなら全行
        /// </summary>
        internal string CustomWhere { get; private set; }

        /// <summary>
        /// 検索条件のパラメーター
        /// </summary>
        internal Dictionary<string, object> CustomWhereParameters { get; } = new Dictionary<string, object>();

        /// <summary>
        /// 検索条件を設定する
        /// </summary>
        /// <param name="where">WHERE句。値は@p0, @p1...で参照する</param>
        /// <param name="values">パラメーターの値</param>
        protected void SetCustomWhere(string where, params object[] values)
        {
            CustomWhere = where;
            CustomWhereParameters.Clear();
            for (int i = 0; i < values.Length; i++)
            {
                CustomWhereParameters.Add("@p" + i, values[i]);
            }
        }
    }
}

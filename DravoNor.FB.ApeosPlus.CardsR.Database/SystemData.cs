using log4net;
using System.Data.SQLite;
using System.Reflection;

namespace DravoNor.FB.ApeosPlus.CardsR.Database
{
    /// <summary>
    /// データベースファイルのキーと値の表(SystemData)
    /// </summary>
    public static class SystemData
    {
        #region 固定値の定義

        /// <summary>ログ出力機能</summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region 静的メソッド

        /// <summary>値を取得する。キーがなければ空文字</summary>
        /// <param name="key">キー</param>
        /// <param name="dbPath">データベースファイルのパス</param>
        /// <returns>値</returns>
        public static string GetValue(string key, string dbPath)
        {
            Log.DebugFormat("GetValue({0},{1})", key, dbPath);
            using (SQLiteConnection connection = OpenTable(dbPath))
            using (SQLiteCommand command = new SQLiteCommand("SELECT Value FROM SystemData WHERE Key = @Key", connection))
            {
                command.Parameters.AddWithValue("@Key", key);
                return (command.ExecuteScalar() as string) ?? "";
            }
        }

        /// <summary>値を設定する</summary>
        /// <param name="key">キー</param>
        /// <param name="value">値</param>
        /// <param name="dbPath">データベースファイルのパス</param>
        public static void SetValue(string key, string value, string dbPath)
        {
            Log.DebugFormat("SetValue({0},{1})", key, dbPath);
            using (SQLiteConnection connection = OpenTable(dbPath))
            using (SQLiteCommand command = new SQLiteCommand("INSERT OR REPLACE INTO SystemData (Key, Value) VALUES (@Key, @Value)", connection))
            {
                command.Parameters.AddWithValue("@Key", key);
                command.Parameters.AddWithValue("@Value", value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>アクセストークンを取得する</summary>
        public static string GetAccessToken(string dbPath) { return GetValue("AccessToken", dbPath); }

        /// <summary>リフレッシュトークンを取得する</summary>
        public static string GetRefreshToken(string dbPath) { return GetValue("RefreshToken", dbPath); }

        /// <summary>アクセストークンの有効期間を取得する</summary>
        public static string GetExpiresIn(string dbPath) { return GetValue("ExpiresIn", dbPath); }

        /// <summary>プロキシの認証タイプを取得する</summary>
        public static string GetProxyAuthType(string dbPath) { return GetValue("ProxyAuthType", dbPath); }

        /// <summary>プロキシのユーザー名を取得する</summary>
        public static string GetProxyUserName(string dbPath) { return GetValue("ProxyUserName", dbPath); }

        /// <summary>プロキシのパスワードを取得する</summary>
        public static string GetProxyUserPW(string dbPath) { return GetValue("ProxyUserPW", dbPath); }

        /// <summary>プロキシの認証タイプを設定する</summary>
        public static void SetProxyAuthType(string value, string dbPath) { SetValue("ProxyAuthType", value, dbPath); }

        /// <summary>データベースファイルを開く(なければ作成する)</summary>
        /// <param name="dbPath">データベースファイルのパス</param>
        /// <returns>開いた接続</returns>
        internal static SQLiteConnection Open(string dbPath)
        {
            SQLiteConnection connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = dbPath }.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>データベースファイルを開き、SystemDataの表がなければ作成する</summary>
        private static SQLiteConnection OpenTable(string dbPath)
        {
            SQLiteConnection connection = Open(dbPath);
            using (SQLiteCommand command = new SQLiteCommand("CREATE TABLE IF NOT EXISTS SystemData (Key TEXT PRIMARY KEY, Value TEXT)", connection))
            {
                command.ExecuteNonQuery();
            }
            return connection;
        }

        #endregion
    }
}

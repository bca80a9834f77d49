/*
 * Exercises the SQLite layer against throw-away database files. Each test instance creates its own
 * temp folder and opens SqlDataAccessor<UploadData> or calls the static SystemData helpers on
 * paths inside it. Dispose clears the SQLite connection pools before deleting the folder. The
 * upload test moves two rows through status values and checks which of the three custom WHERE
 * filters pick each one up. The schema test builds an old table by hand and checks that
 * AddTableColomn upgrades it.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using DravoNor.FB.ApeosPlus.CardsR.Database;
using Xunit;

namespace DravoNor.FB.ApeosPlus.CardsR.Tests
{
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// xUnit constructs the class anew for every test, so each test gets its own GUID-named
        /// folder and no two tests share database files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cardsr-db-" + Guid.NewGuid().ToString("N"));

        public DatabaseTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Pooled connections can keep the .db files open, so the pools are cleared before the
            // recursive delete to keep it from failing on a locked file.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        private string DbPath(string name) => Path.Combine(_dir, name);

        /// <summary>
        /// Runs the search built by where through Select and also checks that GetCount agrees with
        /// the number of rows Select returns, so every filter check covers both queries; the ids
        /// come back in Select's order.
        /// </summary>
        private static List<long> Ids(SqlDataAccessor<UploadData> db, Action<UploadData> where)
        {
            UploadData search = new UploadData();
            where(search);
            Assert.Equal(db.Select(search).Count, db.GetCount(search));
            return db.Select(search).Select(r => r.Id).ToList();
        }

        [Fact]
        public void UploadRowMovesThroughStatusesAndSearches()
        {
            using (SqlDataAccessor<UploadData> db = new SqlDataAccessor<UploadData>(DbPath("local.db")))
            {
                UploadData stored = new UploadData { Status = -1, OwnerId = 42, OwnerName = "山田", Tags = "a\tb", IsOldSrc = 1, ForeImage = "f.jpg", BackImage = "" };
                db.Insert(stored);
                UploadData failed = new UploadData { Status = -1, ForeImage = "g.jpg" };
                db.Insert(failed);
                // Insert is expected to fill in each row's Id, and the two ids must differ.
                Assert.NotEqual(stored.Id, failed.Id);

                failed.Status = 3;
                failed.StatusDesc = "失敗";
                db.Update(failed);

                // Worked case: stored (status -1) matches only the first-upload filter, and failed
                // (status 3) matches only the retry filter.
                Assert.Equal(new List<long> { stored.Id }, Ids(db, s => s.SetCustomWhereForFirstUploadOnly()));
                Assert.Equal(new List<long> { failed.Id }, Ids(db, s => s.SetCustomWhereForRetryUploadOnly()));

                // At -2 stored leaves both the first-upload and the retry-only filters, but the
                // retry-with-now-uploading filter lists both rows in insertion order.
                stored.Status = -2;
                db.Update(stored);
                Assert.Empty(Ids(db, s => s.SetCustomWhereForFirstUploadOnly()));
                Assert.Equal(new List<long> { failed.Id }, Ids(db, s => s.SetCustomWhereForRetryUploadOnly()));
                Assert.Equal(new List<long> { stored.Id, failed.Id }, Ids(db, s => s.SetCustomWhereForRetryUploadWithNowUploading()));

                // An empty search matches every row; the read-back checks that a Japanese name, a
                // tab inside Tags and an empty BackImage survive the round trip.
                UploadData read = db.Select(new UploadData()).Single(r => r.Id == stored.Id);
                Assert.Equal(("山田", 42L, "a\tb", 1, "f.jpg", ""), (read.OwnerName, read.OwnerId, read.Tags, read.IsOldSrc, read.ForeImage, read.BackImage));

                // At status 0 stored drops out of every retry filter, leaving only failed.
                stored.Status = 0;
                db.Update(stored);
                Assert.Equal(new List<long> { failed.Id }, Ids(db, s => s.SetCustomWhereForRetryUploadWithNowUploading()));
                // Delete returns the number of rows removed: 1 the first time and 0 once the row
                // is gone, after which one row is left.
                Assert.Equal(1, db.Delete(stored));
                Assert.Equal(0, db.Delete(stored));
                Assert.Equal(1, db.GetCount(new UploadData()));
            }
        }

        [Fact]
        public void SystemDataKeepsValuesApartPerDatabaseFile()
        {
            // Two files in the same folder. Values set in one must not show up in the other, and a
            // key that was never set reads back as an empty string.
            string local = DbPath("local.db");
            string common = DbPath("common.db");
            Assert.Equal("", SystemData.GetRefreshToken(common));

            SystemData.SetValue("AccessToken", "access", local);
            SystemData.SetValue("RefreshToken", "refresh", common);
            // A second SetValue for the same key overwrites the first, as the access2 read below
            // shows.
            SystemData.SetValue("AccessToken", "access2", local);
            SystemData.SetProxyAuthType("BASIC", local);

            Assert.Equal("access2", SystemData.GetAccessToken(local));
            Assert.Equal("", SystemData.GetAccessToken(common));
            Assert.Equal("refresh", SystemData.GetRefreshToken(common));
            Assert.Equal("", SystemData.GetRefreshToken(local));
            Assert.Equal("BASIC", SystemData.GetProxyAuthType(local));
        }

        [Fact]
        public void AddTableColomnAddsOnlyAMissingColumn()
        {
            string path = DbPath("old.db");
            // Builds the table as it looks without the IsOldSrc column, with one row already in
            // it, before the accessor ever opens the file.
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                new SQLiteCommand("CREATE TABLE UploadData (Id INTEGER PRIMARY KEY AUTOINCREMENT, Status INTEGER, StatusDesc TEXT, OwnerId INTEGER, OwnerName TEXT, LanguageId INTEGER, ShareId INTEGER, Tags TEXT, ForeImage TEXT, BackImage TEXT, SendBeginTimestamp TEXT, SendEndTimestamp TEXT)", connection).ExecuteNonQuery();
                new SQLiteCommand("INSERT INTO UploadData (Status, ForeImage) VALUES (-1, 'old.jpg')", connection).ExecuteNonQuery();
            }
            using (SqlDataAccessor<UploadData> db = new SqlDataAccessor<UploadData>(path))
            {
                db.AddTableColomn("IsOldSrc", "INTEGER DEFAULT 0");
                // The second call on a column that now exists must do nothing rather than throw.
                db.AddTableColomn("IsOldSrc", "INTEGER DEFAULT 0");
                UploadData row = new UploadData { Status = -1, IsOldSrc = 1 };
                db.Insert(row);
                UploadData search = new UploadData();
                search.SetCustomWhereForFirstUploadOnly();
                // The old row gets 0 from the column's DEFAULT and the new row keeps 1; both have
                // Status -1, so the first-upload filter returns both.
                Assert.Equal(new[] { 0, 1 }, db.Select(search).Select(r => r.IsOldSrc));
            }
            // Whether or not the freshly created table already has the column, AddTableColomn must
            // leave it usable.
            using (SqlDataAccessor<UploadData> db = new SqlDataAccessor<UploadData>(DbPath("new.db")))
            {
                db.AddTableColomn("IsOldSrc", "INTEGER DEFAULT 0");
                db.Insert(new UploadData { IsOldSrc = 1 });
                Assert.Equal(1, db.Select(new UploadData()).Single().IsOldSrc);
            }
        }
    }
}

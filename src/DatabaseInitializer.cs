/*
 * Prepares the app's SQLite database at startup. It copies the packaged database into the app data
 * folder if no copy is there yet. It then reads the system font families through Win2D and stores
 * them in the 利用可能フォント table of that copy. The copy comes first because the font step opens the
 * database at the same path, and table creation and all inserts share one transaction.
 */
using System;
using Microsoft.Data.Sqlite;
using Microsoft.Maui.Storage;
using Microsoft.Graphics.Canvas.Text;

namespace pelneza
{
    /// <summary>
    /// アプリケーションのデータベースを初期化・セットアップするユーティリティクラス
    /// </summary>
    public static class DatabaseInitializer
    {
        /// <summary>
        /// データベースファイルの存在確認とフォント情報の登録を実行する
        /// </summary>
        /// <returns>非同期処理のタスク</returns>
        public static async Task EnsureDatabaseAsync()
        {
            string dbName = "history_2026_01_24.sqlite3";
            string targetPath = Path.Combine(FileSystem.AppDataDirectory, dbName);

            // DBファイルがまだ無ければアプリパッケージからコピー
            if (!File.Exists(targetPath))
            {
                // Copying only when the file is missing keeps rows saved in earlier runs; both
                // streams close at the end of this block, before the font step opens the file.
                using var stream = await FileSystem.OpenAppPackageFileAsync(dbName);
                using var outFile = File.Create(targetPath);
                await stream.CopyToAsync(outFile);
            }

            // フォントの登録と確認処理を実行
            SearchInstalledFont();
        }

        /// <summary>
        /// Win2D を使用して利用可能な全システムフォントを取得し DB に登録する
        /// </summary>
        public static void SearchInstalledFont()
        {
            // 取得したフォント名を格納するリスト
            var allFonts = new List<string>();

            // CanvasTextFormat からシステムにインストールされている全フォントファミリを取得
            string[] systemFonts = CanvasTextFormat.GetSystemFontFamilies();

            // リストにフォント名を追加
            allFonts.AddRange(systemFonts);

            // フォントが1つも見つからなかった場合のフォールバック
            if (allFonts.Count == 0)
            {
                // With an empty system list, two fixed family names are stored instead, so the
                // table still gets entries from this call.
                allFonts.Add("MS Gothic");
                allFonts.Add("MS Mincho");
            }

            // 取得した全フォントのリストを DB へ保存
            SaveFontListToDatabase(allFonts);
        }

        /// <summary>
        /// フォント名のリストを SQLite データベースに保存する
        /// </summary>
        /// <param name="fonts">保存するフォント名のリスト</param>
        private static void SaveFontListToDatabase(List<string> fonts)
        {
            string dbPath = Path.Combine(FileSystem.AppDataDirectory, "history_2026_01_24.sqlite3");
            using var conn = new SqliteConnection($"Data Source={dbPath}");
            conn.Open();

            // On success every name appears at once; on any exception the catch rolls back and the
            // error is not passed on, so startup continues without the new names.
            using var transaction = conn.BeginTransaction();
            try
            {
                // テーブルが存在しない場合は作成
                string createTableSql = "CREATE TABLE IF NOT EXISTS 利用可能フォント (フォント名 TEXT PRIMARY KEY)";
                using (var cmd = new SqliteCommand(createTableSql, conn, transaction))
                {
                    cmd.ExecuteNonQuery();
                }

                // 重複を避けて各フォント名を挿入
                string insertSql = "INSERT OR IGNORE INTO 利用可能フォント (フォント名) VALUES (@name)";
                // フォント名 is the primary key and INSERT OR IGNORE skips names already stored, so
                // repeated startups and duplicates in the list add nothing and raise no error.
                foreach (var font in fonts)
                {
                    using var cmd = new SqliteCommand(insertSql, conn, transaction);
                    cmd.Parameters.AddWithValue("@name", font);
                    cmd.ExecuteNonQuery();
                }

                // すべての処理が成功したらコミット
                transaction.Commit();
            }
            catch (Exception)
            {
                // エラー発生時はロールバック
                transaction.Rollback();
            }
        }
    }
}

/*
 * Keeps the user settings as static values with defaults and loads them from the first row of the
 * 設定 table in the app data database. Loading also passes the volume to gSound and writes the font
 * name and text size into two app styles. It therefore needs the database copy in place and must
 * run before the pages using those styles are built.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Maui.Storage;
using System.Linq;

namespace pelneza
{
    public static class gSetting
    {
        /// <summary>
        /// Opens the copy that DatabaseInitializer puts in AppDataDirectory.
        /// </summary>
        private static string DatabaseFile = "history_2026_01_24.sqlite3";
        /// <summary>
        /// Built once, when the class is first used, from the app data folder, so it points at the
        /// copy rather than the packaged file.
        /// </summary>
        private static string ConnectionString = $"Data Source={Path.Combine(FileSystem.AppDataDirectory, DatabaseFile)}";

        public static  bool m_音の有無 { get; set; } = true;
        public static  int m_音量 { get; set; } = 50;
        public static  int m_文字の大きさ { get; set; } = 15;
        public static string m_フォント名{ get; set; } = "MS ゴシック";


        public static void LoadSettings()
        {
            using (var connection = new SqliteConnection(ConnectionString))
            {
                connection.Open();
                string sql = "SELECT `音の有無`, `音量`, `文字の大きさ`, `フォント名` FROM 設定 LIMIT 1";

                using (var command = new SqliteCommand(sql, connection))
                using (var reader = command.ExecuteReader())
                {
                    // With no row, every setting keeps its current value, which on first load
                    // means the defaults above.
                    if (reader.Read())
                    {
                        m_音の有無 = reader.GetBoolean(0);
                        m_音量 = reader.GetInt32(1);
                        m_文字の大きさ = reader.GetInt32(2);
                        m_フォント名 = reader.GetString(3);
                    }
                }
            }
            // Runs whether or not a row was read; with the default 50, gSound gets 0.5.
            gSound.SetVolume(m_音量);

            // The style is changed in place, so every element that takes SubHeadline after this call
            // gets the font; elements already made keep the one they had.
            if (Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue("SubHeadline", out var styleSubHeadline))
            {
                if (styleSubHeadline is Microsoft.Maui.Controls.Style style)
                {
                    var existing = style.Setters.FirstOrDefault(s => s.Property == Microsoft.Maui.Controls.Label.FontFamilyProperty);
                    if (existing != null)
                    {
                        existing.Value = m_フォント名;
                    }
                    else
                    {
                        // When SubHeadline has no font setter one is added, so the font applies
                        // either way.
                        style.Setters.Add(new Microsoft.Maui.Controls.Setter
                        {
                            Property = Microsoft.Maui.Controls.Label.FontFamilyProperty,
                            Value = m_フォント名
                        });
                    }
                }
            }

            if (Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue("pelneza_ButtonStyle", out var styleObj))
            {
                if (styleObj is Microsoft.Maui.Controls.Style styles)
                {
                    // Microsoft.Maui.Controls.Setter と Microsoft.Maui.Controls.Label を指定
                    var sizeSetter = styles.Setters.FirstOrDefault(s => s.Property == Microsoft.Maui.Controls.Label.FontSizeProperty);
                    // Unlike the font, the size is only written into an existing FontSize setter;
                    // none is added if the style lacks one.
                    if (sizeSetter != null)
                    {
                        sizeSetter.Value = m_文字の大きさ;
                    }
                }
            }
        }

        // テスト用のメソッド
        public static void PrintStatus()
        {
        }
    }
}

/*
 * Edits the sound, volume, font and text-size settings held in gSetting and writes them to the
 * SQLite settings table. The constructor hides two buttons, loads gSetting and the font list, and
 * fills the controls before any change handler is attached, so filling them marks nothing as
 * changed. Each handler copies its control's value into gSetting, updates the preview or sound at
 * once and sets the static unsaved flag. Save clears that flag after a successful write, and the
 * title button checks it before leaving. Reset pushes defaults through the same handlers and then
 * saves.
 */
using System;
using System.Linq;
using System.Text;

using Plugin.Maui.Audio;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls; // これが最も重要
using Microsoft.Data.Sqlite;
using Microsoft.Maui.ApplicationModel;

namespace pelneza.EraQuiz;

public partial class SettingsPage : ContentPage
{
    // 設定変更があったかのフラグ (true=変更あり)
    private static bool m_bChangedFlag = false;
    // データベースファイル名
    private string databaseFile = "history_2026_01_24.sqlite3";

    public SettingsPage()
    {
        InitializeComponent();

        // 行削除はDBマネージャにて行っているので非表示化
        ContactForm.IsVisible = false;
        ClearData.IsVisible = false;

        LoadSettings();

        // The flag is static, so it may still be true from an earlier instance of this page;
        // clearing it here starts each page with no pending changes.
        m_bChangedFlag = false;
    }

    /// <summary>
    /// Attaches the change handlers each time it runs, so it must be called once per page; a second
    /// call would make every change fire its handler twice.
    /// </summary>
    private void LoadSettings()
    {
        // DBから設定を読み込みメンバ変数に格納
        gSetting.LoadSettings();

        // -------------------------------------------------------------
        // Pickerの選択肢をDBの「利用可能フォント」テーブルから取得
        // -------------------------------------------------------------
        try
        {
            string dbPath = Path.Combine(FileSystem.AppDataDirectory, databaseFile);
            using (SqliteConnection conn = new SqliteConnection($"Data Source={dbPath}"))
            {
                conn.Open();
                string sql = "SELECT フォント名 FROM 利用可能フォント ORDER BY フォント名 ASC";
                using (var cmd = new SqliteCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    FontPicker.Items.Clear();
                    while (reader.Read())
                    {
                        FontPicker.Items.Add(reader.GetString(0));
                    }
                }
            }
        }
        catch (Exception)
        {
            // 万が一DB読み込みに失敗してもPickerが空にならないよう最低限のフォントを追加
            if (FontPicker.Items.Count == 0)
            {
                // If the failure came after some rows were read, those names are kept and no
                // fallback is added.
                FontPicker.Items.Add("MS Gothic");
                FontPicker.Items.Add("MS Mincho");
            }
        }

        // -------------------------------------------------------------
        // 各コントロールへの値セット
        // -------------------------------------------------------------
        SoundSwitch.IsToggled = gSetting.m_音の有無;
        // These values are assigned before any handler is subscribed, so loading neither plays the
        // test sound nor sets the changed flag.
        VolumeSlider.Value = gSetting.m_音量;
        FontSizeSlider.Value = gSetting.m_文字の大きさ;

        // フォントが見つかれば選択、見つからなければ最初の1つを選択
        if (!string.IsNullOrEmpty(gSetting.m_フォント名) && FontPicker.Items.Contains(gSetting.m_フォント名))
        {
            FontPicker.SelectedIndex = FontPicker.Items.IndexOf(gSetting.m_フォント名);
        }
        else if (FontPicker.Items.Count > 0)
        {
            FontPicker.SelectedIndex = 0;
        }

        // 各コントロールのイベントリスナ登録
        // フォント一覧
        FontPicker.SelectedIndexChanged += (sender, e) =>
        {
            if (FontPicker.SelectedIndex != -1)
            {
                string selectedFont = FontPicker.Items[FontPicker.SelectedIndex];
                gSetting.m_フォント名 = selectedFont;
                TestFontView.FontFamily = selectedFont;
                m_bChangedFlag = true;
            }
        };

        // スウトオンオフ
        SoundSwitch.Toggled += (sender, e) =>
        {
            gSetting.m_音の有無 = e.Value; // スイッチの状態(true/false)をそのまま代入
            m_bChangedFlag = true;
        };

        // 音量スライダー
        VolumeSlider.ValueChanged += (s, e) =>
        {
            // The cast truncates, so a slider value of 42.7 is stored and applied as volume 42.
            gSetting.m_音量 = (int)e.NewValue;

            // 音量を反映する
            gSound.SetVolume(gSetting.m_音量);

            // 確認用音声の再生
            if (gSetting.m_音の有無)  // スイッチがONの場合のみ
            {
                // 関数が待機しないよう PlayMp3InNewThread メソッドを使用
                gSound.PlayMp3InNewThread("SE_01_syutsudai.mp3");
            }

            m_bChangedFlag = true;
        };

        // フォントサイズスライダー
        FontSizeSlider.ValueChanged += (s, e) =>
        {
            double newSize = e.NewValue;
            gSetting.m_文字の大きさ = (int)newSize;
            TestFontView.FontSize = newSize;

            // ボタンのスタイルの文字サイズを変更する
            if (Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue("pelneza_ButtonStyle", out var obj) && obj is Microsoft.Maui.Controls.Style myStyle)
            {
                // Looks for the font-size setter in the app-wide button style, so every control
                // using that style picks up the new size; if the style or the setter is absent,
                // only the preview changes.
                var fontSizeSetter = myStyle.Setters.FirstOrDefault(st => st.Property == Microsoft.Maui.Controls.Label.FontSizeProperty);
                if (fontSizeSetter != null)
                {
                    fontSizeSetter.Value = (int)newSize;
                }
            }

            m_bChangedFlag = true;
        };

        // The preview uses the stored font name even when the picker fell back to its first entry.
        TestFontView.FontFamily = gSetting.m_フォント名;
        TestFontView.FontSize = gSetting.m_文字の大きさ;

    }

    // リセットボタン
    private void OnResetSettingsClicked(object sender, EventArgs e)
    {
        // These assignments go through the handlers attached in LoadSettings, which write the
        // defaults into gSetting, set the changed flag and, with sound on, may play the test sound
        // as the volume moves to 50.
        SoundSwitch.IsToggled = true;
        VolumeSlider.Value = 50;
        FontSizeSlider.Value = 18;
        FontPicker.SelectedIndex = 0;

        // リセット
        Preferences.Default.Clear();

        // The alert is not awaited, so the save below starts right away and shows its own result
        // alert.
        DisplayAlert("設定", "デフォルトに戻しました", "OK");

        // SAVEボタン
        OnSaveClicked(sender, e);
    }

    // データクリアボタン
    private async void OnClearDataClicked(object sender, EventArgs e)
    {
        bool answer = await DisplayAlert("確認", "今までの回答データをすべて消去しますか？", "はい", "いいえ");
        if (answer)
        {
            await DisplayAlert("完了", "データを初期化しました", "OK");
        }
    }

    // 連絡フォームボタン
    private async void OnContactClicked(object sender, EventArgs e)
    {
        try
        {
            // 外部ブラウザでURLを開く
            var url = new Uri("https://example.com/contact");
            await Launcher.Default.OpenAsync(url);
        }
        catch (Exception)
        {
            await DisplayAlert("エラー", "ブラウザを開けませんでした", "OK");
        }
    }

    // タイトルに戻るボタン
    private async void OnGotoTitleClicked(object sender, EventArgs e)
    {
        // 確認
        if (m_bChangedFlag == true)
        {
            // Yes discards the changes and leaves; No asks again, where Yes saves and leaves and
            // No stays on this page.
            bool answer = await DisplayAlert("確認", "変更が保存されていません。破棄して戻りますか？", "はい", "いいえ");
            if (answer == false)
            {
                // 保存するか
                answer = await DisplayAlert("確認", "保存してタイトルに戻りますか？", "はい", "いいえ");

                if (answer)
                {
                    // OnSaveClicked is async void, so the page is replaced without waiting for the
                    // write or its alert to finish.
                    OnSaveClicked(sender, e);
                }
                else
                {
                    return;
                }
            }
        } // フラグチェック

        // ページ遷移（新しいタイトル画面から画面の履歴を始め直す）
        Microsoft.Maui.Controls.Application.Current.Windows[0].Page = new AppShell();
    }

    // SAVEボタン  
    private async void OnSaveClicked(object sender, EventArgs e)
    {
        try
        {

            // Picker から文字列を取得してセットする
            if (FontPicker.SelectedIndex != -1)
            {
                gSetting.m_フォント名 = FontPicker.Items[FontPicker.SelectedIndex];
            }

            // UPSERT（UpdateができなければInsert）のロジック
            string connectionString = $"Data Source={Path.Combine(FileSystem.AppDataDirectory, databaseFile)}";
            using (var connection = new SqliteConnection(connectionString))
            {
                await connection.OpenAsync();

                // まずはUPDATEを試みる
                string updateSql = @"
                    UPDATE 設定 
                    SET 
                        `音の有無` = @isSoundOn, 
                        `音量` = @volume, 
                        `文字の大きさ` = @fontSize, 
                        `フォント名` = @fontName";

                // The UPDATE has no WHERE clause, so it rewrites every row of the settings table;
                // zero affected rows means the table is empty, and one row is inserted instead.
                using (var command = new SqliteCommand(updateSql, connection))
                {
                    // gSetting.m_音の有無 を 0/1 へ変換
                    int boolToInt = gSetting.m_音の有無 ? 1 : 0;
                    command.Parameters.AddWithValue("@isSoundOn", boolToInt);
                    command.Parameters.AddWithValue("@volume", gSetting.m_音量);
                    command.Parameters.AddWithValue("@fontSize", gSetting.m_文字の大きさ);
                    command.Parameters.AddWithValue("@fontName", gSetting.m_フォント名 ?? "MS ゴシック");

                    int rowsAffected = await command.ExecuteNonQueryAsync();

                    // レコードが存在せず更新できなかった場合はInsertを実行
                    if (rowsAffected == 0)
                    {
                        string insertSql = @"
                            INSERT INTO 設定 (`音の有無`, `音量`, `文字の大きさ`, `フォント名`) 
                            VALUES (@isSoundOn, @volume, @fontSize, @fontName)";

                        // Reuses the same command, so the four parameters already bound apply to
                        // the INSERT too.
                        command.CommandText = insertSql;
                        await command.ExecuteNonQueryAsync();
                    }
                }
            }

            // 保存できたときだけ変更フラグを下ろす
            m_bChangedFlag = false;
            // Reached only if the writes succeed; on an exception the flag stays set, so leaving
            // for the title still warns about unsaved changes.
            await DisplayAlert("保存", "設定をデータベースに保存しました", "OK");
        }
        catch (Exception)
        {
            await DisplayAlert("エラー", $"保存に失敗しました", "OK");
        }

    }

}

/*
 * Runs a four-choice quiz page. When the page appears, it reads one fixed section of questions
 * from a local SQLite file into the static list m_quizItems on a background thread, then shows the
 * questions one at a time. Each answer button sets a choice number from 1 to 4 and calls 答え合わせ,
 * which locks the buttons, updates the counters, stores the choice on the item and copies it into
 * the fixed-size record arrays. The next button advances the zero-based index, and 問題を出す switches
 * to the result summary once the index reaches the item count. The back-to-top button writes the
 * recorded answers into the answer history table in one transaction, then pops the page.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;

namespace pelneza.Section_0100;

public partial class Section_0100_100 : ContentPage
{
    // DBファイル名（必要に応じてMainPageで指定した名称に合わせてください）
    public const string dbFileName = "history_2026_01_24.sqlite3";

    // データベース保存先のフルパス
    public static string dbPath = Path.Combine(FileSystem.AppDataDirectory, dbFileName);
    
    // SQL文：時代、部分、問題、選択肢、答え、難易度、解説 を取得
    public static string read_SQL = @"SELECT ""ID"", ""時代"", ""部分"", ""問題"", ""選択肢1"", ""選択肢2"", ""選択肢3"", ""選択肢4"", ""答え"", ""難易度"", ""解説""
                  FROM ""クイズ_問題""
                  WHERE ""部分"" = '縄文01_社会'
                  ORDER BY ""ID"";";

    /// <summary>
    /// Last pressed choice: 1 to 4 after a choice button, and back to 0 when moving to the next
    /// question.
    /// </summary>
    public static int m_iSelectNumber = 0;

    /// <summary>
    /// Zero-based index into m_quizItems for the question on screen; it equals the item count once
    /// all questions are done.
    /// </summary>
    public static int m_i現在の問題の番号 = 0;
    /// <summary>
    /// Correct and wrong answers given in this run; 答え合わせ increases exactly one of them per
    /// answered question.
    /// </summary>
    public static int m_i正解数    = 0;
    public static int m_i不正解数   = 0;

    // 配列は 10 件分だけ確保
    public static int[]   m_i記録_問題ID      = new int[10];
    /// <summary>
    /// Each record array is indexed by question number, so slot i of every array describes the same
    /// answer; questions at index 10 or above are not recorded.
    /// </summary>
    public static int[]   m_i記録_選択した答え = new int[10];
    public static int[]   m_i記録_正誤        = new int[10];
    public static string[] m_i記録_区分_時代  = new string[10];
    public static string[] m_i記録_区分_部分   = new string[10];
    public static int[]   m_i記録_難易度      = new int[10];

    // DB から取得したクイズ項目
    public static List<QuizItem> m_quizItems = new List<QuizItem>();

    /// <summary>
    /// Resets the index and counters because they are static and would otherwise carry over from an
    /// earlier visit to this page. The record arrays and m_quizItems are not touched here.
    /// </summary>
    public Section_0100_100()
    {
        InitializeComponent();
        // index を初期化
        m_iSelectNumber    = 0;
        m_i現在の問題の番号 = 0;
        m_i正解数          = 0;
        m_i不正解数         = 0;
    }

    /*
     *  表示された時：
     *  - Databaseを開く
     */
    protected override async void OnAppearing()
    {
        // The load is awaited before 問題を出す, so the question list is complete before anything is
        // shown. After a failed load the alert is shown and display still proceeds with whatever
        // the list holds; an empty list goes straight to the results view.
        base.OnAppearing();

        try
        {
            // DBから問題を取得
            await LoadQuizItemsFromDatabaseAsync();
        }
        catch (Exception ex)
        {
            await DisplayAlert("DB読み込みエラー", ex.Message, "OK");
        }

        // 問題を表示
        問題を出す();
    }

    /// <summary>
    /// SQLite の問題テーブルを読み込み、m_quizItems にセットする
    /// </summary>
    private async Task LoadQuizItemsFromDatabaseAsync()
    {
        // DB ファイルが存在しない場合は例外を投げる
        if (!File.Exists(dbPath))
        {
            // Thrown before the list is cleared, so on a missing file m_quizItems keeps any items
            // from an earlier load.
            throw new FileNotFoundException("データベースが見つかりません: " + dbPath);
        }

        // リストの初期化
        m_quizItems.Clear();

        // 接続文字列を明示的に組み立てる（ReadOnly 接続を使用）
        var connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = dbPath,   // ここには必ずフルパスを指定する
            Mode = SqliteOpenMode.ReadOnly
        }.ToString();

        // DB アクセスはバックグラウンドスレッドで行う（UI スレッドをブロックしないため）
        await Task.Run(() =>
        {
            // Everything inside Task.Run runs off the UI thread, including the Adds to the shared
            // list; callers must await this method before reading m_quizItems.
            using (var connection = new SqliteConnection(connectionString))
            {
                // 同期メソッドを UI スレッドから切り離した状態で呼び出す
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    // read_SQL filters on one fixed 部分 value and orders by ID, so question order
                    // follows the ID column.
                    command.CommandText = read_SQL;

                    // 読み込みはブロッキング処理のままにしておく
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // DB の列を型安全に取り出す（既存のデータが一部 NULL の場合でも安全に扱う）
                            int id = reader["ID"] != DBNull.Value ? Convert.ToInt32(reader["ID"]) : 0;

                            // `as string` gives null for both DBNull and non-text values, and the
                            // `??` turns either into an empty string, so later display code never
                            // sees null text.
                            string 時代 = reader["時代"] as string ?? string.Empty;
                            string 部分 = reader["部分"] as string ?? string.Empty;
                            string q   = reader["問題"] as string ?? string.Empty;
                            string c1  = reader["選択肢1"] as string ?? string.Empty;
                            string c2  = reader["選択肢2"] as string ?? string.Empty;
                            string c3  = reader["選択肢3"] as string ?? string.Empty;
                            string c4  = reader["選択肢4"] as string ?? string.Empty;
                            int ans     = 0;
                            // Parsing the ToString form accepts the answer whether SQLite stored
                            // it as an integer or as digit text, for example 3 or "3". NULL or
                            // non-numeric values leave ans at 0, which matches no choice button.
                            object? rawAnswer = reader["答え"];
                            if (rawAnswer != null && rawAnswer != DBNull.Value && int.TryParse(rawAnswer.ToString(), out int parsedAnswer))
                            {
                                ans = parsedAnswer;
                            }
                            int level   = 0;
                            // 難易度 uses the same parse-or-0 rule as the answer column.
                            object? rawLevel = reader["難易度"];
                            if (rawLevel != null && rawLevel != DBNull.Value && int.TryParse(rawLevel.ToString(), out int parsedLevel))
                            {
                                level = parsedLevel;
                            }
                            string exp  = reader["解説"] as string ?? string.Empty;


                            // QuizItem のコンストラクタに合わせて値を組み立てる
                            var item = new QuizItem(
                                id,         // SQLite の ID 列
                                時代,        // 時代
                                部分,        // 部分
                                q,          // 問題文
                                c1, c2, c3, c4, // 選択肢
                                ans,        // 正解の番号
                                level,      // 難易度
                                exp         // 解説
                            );


                            m_quizItems.Add(item);
                        }

                        connection.Close();
                    }
                }
            }
        });
    }

    /// <summary>
    /// Hides the question controls and builds a colored per-question report from m_quizItems. It
    /// reads the choice each item stored in SelectAnswer, not the record arrays, so it covers every
    /// question, including those beyond the first 10.
    /// </summary>
    public void 結果を表示()
    {
        // メイン部分を非表示に
        QuestionLabel.Text = "全問終了しました！お疲れ様でした！";
        QuestionLabel.IsVisible = false;
        トップへもどるButton.IsVisible = true;
        SelectButton1.IsVisible = false;
        SelectButton2.IsVisible = false;
        SelectButton3.IsVisible = false;
        SelectButton4.IsVisible = false;
        ResultLabel.IsVisible = false;
        解説Label.IsVisible = false;
        NextButton.IsVisible = false;

        // ★スクロールビューと結果ラベルを表示
        結果ScrollView.IsVisible = true;
        結果Label.IsVisible = true;

        // とりあえず数とかだけ表示
        結果Label.Text = $"正解数: {m_i正解数} 不正解数: {m_i不正解数}";

        // 詳細な解答履歴を生成
        var sb = new FormattedString();
        
        // サマリー行
        sb.Spans.Add(new Span { 
            Text = $"正解数: {m_i正解数}   不正解数: {m_i不正解数}\n"
        });
        
        sb.Spans.Add(new Span { 
            Text = new string('─', 40) + "\n"
        });

        for (var i = 0; i < m_quizItems.Count; i++)
        {
            var item = m_quizItems[i];
            // Maps the 1-based answer number to its choice text; any other value, such as 0 from
            // an unparsable column, shows "(不明)".
            string 正解選択肢 = item.Answer switch
            {
                1 => item.Choice1,
                2 => item.Choice2,
                3 => item.Choice3,
                4 => item.Choice4,
                _ => "(不明)"
            };

            // Any SelectAnswer value other than 1 to 4 is shown as "未回答".
            string 選択文字 = item.SelectAnswer switch
            {
                1 => item.Choice1,
                2 => item.Choice2,
                3 => item.Choice3,
                4 => item.Choice4,
                _ => "未回答"
            };

            int 正解番号 = item.Answer;
            // The same comparison drives both the mark and its color, blue for a match and red
            // otherwise, so the two always agree.
            string 判定 = (item.SelectAnswer == 正解番号) ? "〇" : "×";
            Color 判定色 = (item.SelectAnswer == 正解番号) ? Colors.Blue : Colors.Red;

            sb.Spans.Add(new Span { Text = $"問題 {i + 1}: {item.Question}\n" });
            sb.Spans.Add(new Span { Text = "正解: " });
            sb.Spans.Add(new Span { Text = 正解選択肢 + "\n" });

            sb.Spans.Add(new Span { Text = "判定: " });
            sb.Spans.Add(new Span { Text = 判定 + "\n", TextColor = 判定色 });

            sb.Spans.Add(new Span { Text = "あなたの回答： " });
            sb.Spans.Add(new Span { Text = 選択文字 + "\n", TextColor = 判定色 });

            // Blank or whitespace-only explanations are left out of the report instead of printing
            // an empty "解説:" line.
            if (!string.IsNullOrWhiteSpace(item.Explanation))
                sb.Spans.Add(new Span { Text = "解説: " + item.Explanation + "\n" });

            sb.Spans.Add(new Span { Text = "\n" });
        }

        結果Label.FormattedText = sb;

        // ★スクロール位置を一番上に戻す（新規表示時に見やすくする）
        _ = 結果ScrollView.ScrollToAsync(0, 0, animated: false);
    }

    /// <summary>
    /// Shows the question at the current index, or the results once the index reaches the count.
    /// For example, index 0 of 12 items gives the header "問題 1 / 12".
    /// </summary>
    public void 問題を出す()
    {
        int 問題数 = m_quizItems.Count;

        // 全問終わったか？
        if (m_i現在の問題の番号 >= 問題数)
        {
            結果を表示();
            return;
        }

        // 通常表示
        QuestionCountLabel.IsVisible = true;
        QuestionCountLabel.Text = $"問題 {m_i現在の問題の番号 + 1} / {問題数}";

        QuestionLabel.Text   = m_quizItems[m_i現在の問題の番号].Question;
        SelectButton1.Text   = m_quizItems[m_i現在の問題の番号].Choice1;
        SelectButton2.Text   = m_quizItems[m_i現在の問題の番号].Choice2;
        SelectButton3.Text   = m_quizItems[m_i現在の問題の番号].Choice3;
        SelectButton4.Text   = m_quizItems[m_i現在の問題の番号].Choice4;

        // Hides the feedback left from the previous question and re-enables the buttons that 答え合わせ
        // disabled.
        ResultLabel.IsVisible = false;
        解説Label.IsVisible  = false;
        NextButton.IsVisible = false;

        // UI を元に戻す
        SelectButton1.IsEnabled = true;
        SelectButton2.IsEnabled = true;
        SelectButton3.IsEnabled = true;
        SelectButton4.IsEnabled = true;


    }

    /// <summary>
    /// Called with the 1-based number of the pressed button. Disabling all four buttons first means
    /// each question can be answered and counted only once; only the next button, which advances
    /// the index, re-enables them.
    /// </summary>
    public void 答え合わせ(int selectNumber)
    {
        ResultLabel.IsVisible = true;
        解説Label.IsVisible  = true;
        NextButton.IsVisible = true;

        SelectButton1.IsEnabled = false;
        SelectButton2.IsEnabled = false;
        SelectButton3.IsEnabled = false;
        SelectButton4.IsEnabled = false;

        int trueNum = m_quizItems[m_i現在の問題の番号].Answer;

        if (selectNumber == trueNum)
        {
            ResultLabel.Text = "正解です！おめでとうございます！";
            m_i正解数++;
        }
        else
        {
            ResultLabel.Text = "不正解です。もう一度挑戦してください。";
            m_i不正解数++;
        }

        解説Label.Text = "解説：" + m_quizItems[m_i現在の問題の番号].Explanation;

        // 後で結果一覧で「何を選んだか」を表示できるように一時保存
        m_quizItems[m_i現在の問題の番号].SelectAnswer = selectNumber;
        // 履歴テーブル用にも安全に記録（最初の 10 問のみ）
        if (m_i現在の問題の番号 < m_i記録_問題ID.Length)
        {
            m_i記録_問題ID[m_i現在の問題の番号]      = m_quizItems[m_i現在の問題の番号].ID;
            m_i記録_選択した答え[m_i現在の問題の番号] = selectNumber;
            // Stored as 1 for correct and 0 for wrong, the same comparison used for the counters
            // above.
            m_i記録_正誤[m_i現在の問題の番号]        = (selectNumber == trueNum) ? 1 : 0;
            m_i記録_区分_時代[m_i現在の問題の番号]   = m_quizItems[m_i現在の問題の番号].時代;
            m_i記録_区分_部分[m_i現在の問題の番号]    = m_quizItems[m_i現在の問題の番号].部分;
            m_i記録_難易度[m_i現在の問題の番号]      = m_quizItems[m_i現在の問題の番号].難易度;
        }
    }

    /// <summary>
    /// Does nothing at all when this page is the only page on the navigation stack. Otherwise it
    /// tries to save the history, and the page is popped whether or not the save succeeded, after
    /// an alert on failure.
    /// </summary>
    private async void OnSection_BackToTopButton(object sender, EventArgs e)
    {
        // 前のページに戻る
        if (Navigation != null && Navigation.NavigationStack.Count > 1)
        {
            try
            {
                // DB が無ければ何もしないで戻る
                if (!File.Exists(dbPath))
                {
                    await DisplayAlert("DB書き込みエラー", "データベースが見つかりません: " + dbPath, "OK");
                    await Navigation.PopAsync();
                    return;
                }

                var builder = new SqliteConnectionStringBuilder
                {
                    DataSource = dbPath,
                    Mode = SqliteOpenMode.ReadWrite
                };

                // Opened read-write, unlike the read-only connection used for loading.
                using (var connection = new SqliteConnection(builder.ToString()))
                {
                    connection.Open();

                    // 10 問以下なら全部、10 問を超えている場合は最初の 10 問のみを記録
                    using (var transaction = connection.BeginTransaction())
                    {
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText =
                                "INSERT INTO \"クイズ_解答履歴\" (\"問題ID\", \"選択した答え\", \"正誤\", \"区分_時代\", \"区分_部分\", \"難易度\")\r\n                          VALUES (@id, @selected, @correct, @zidai, @section, @nanido);";

                            // The parameters are created once and only their values change in the
                            // loop, so one command is reused for every row.
                            var pId    = command.CreateParameter();
                            pId.ParameterName = "@id";
                            command.Parameters.Add(pId);

                            var pSel   = command.CreateParameter();
                            pSel.ParameterName = "@selected";
                            command.Parameters.Add(pSel);

                            var pCorr  = command.CreateParameter();
                            pCorr.ParameterName = "@correct";
                            command.Parameters.Add(pCorr);

                            var pZidai = command.CreateParameter();
                            pZidai.ParameterName = "@zidai";
                            command.Parameters.Add(pZidai);

                            var pSec   = command.CreateParameter();
                            pSec.ParameterName = "@section";
                            command.Parameters.Add(pSec);

                            var pLv    = command.CreateParameter();
                            pLv.ParameterName = "@nanido";
                            command.Parameters.Add(pLv);

                            // Limits the loop to the slots that can hold data: 3 questions give 3,
                            // and 15 questions give 10.
                            int maxCount = Math.Min(10, m_quizItems.Count);
                            for (int i = 0; i < maxCount; i++)
                            {
                                // A slot where both the ID and the choice are 0 was never filled
                                // by 答え合わせ (an unanswered question), so it is skipped.
                                if (m_i記録_問題ID[i] == 0 && m_i記録_選択した答え[i] == 0)
                                {
                                    continue;
                                }

                                pId.Value   = m_i記録_問題ID[i];
                                pSel.Value  = m_i記録_選択した答え[i];
                                pCorr.Value = m_i記録_正誤[i];
                                // A null string slot is written as an empty string.
                                pZidai.Value = m_i記録_区分_時代[i] ?? string.Empty;
                                pSec.Value  = m_i記録_区分_部分[i]  ?? string.Empty;
                                pLv.Value   = m_i記録_難易度[i];

                                command.ExecuteNonQuery();
                            }

                            transaction.Commit();
                        }
                    }

                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("DB書き込みエラー", ex.Message, "OK");
            }

            await Navigation.PopAsync();
        }
    }

    /// <summary>
    /// Advancing past the last question makes the index equal the count, which 問題を出す treats as the
    /// signal to show the results.
    /// </summary>
    private async void OnSection_NextButton(object sender, EventArgs e)
    {
        m_iSelectNumber = 0;
        m_i現在の問題の番号++;
        問題を出す();
    }

    /// <summary>
    /// Each choice handler passes its own number to 答え合わせ, where it is compared with the item's
    /// Answer; buttons 2 to 4 follow the same pattern.
    /// </summary>
    private async void OnSection_Select1(object sender, EventArgs e)
    {
        m_iSelectNumber = 1;
        答え合わせ(m_iSelectNumber);
    }

    private async void OnSection_Select2(object sender, EventArgs e)
    {
        m_iSelectNumber = 2;
        答え合わせ(m_iSelectNumber);
    }

    private async void OnSection_Select3(object sender, EventArgs e)
    {
        m_iSelectNumber = 3;
        答え合わせ(m_iSelectNumber);
    }

    private async void OnSection_Select4(object sender, EventArgs e)
    {
        m_iSelectNumber = 4;
        答え合わせ(m_iSelectNumber);
    }
}

/*
 * Runs a multiple-choice quiz page. When the page appears, it reads the questions for one fixed 部分
 * from a local SQLite file into a static list and shows them one at a time. Each choice button
 * passes its number (1 to 4) to 答え合わせ, which scores the answer and stores the choice on the item
 * and in ten-slot record arrays. Next advances the static index, and 問題を出す shows the following
 * question or, past the last one, calls 結果を表示 for a coloured summary. The back button writes the
 * recorded answers to the history table in one transaction and pops the page.
 */
namespace pelneza.Section_0100;

using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

public partial class Section_0100_200 : ContentPage
{
    public const string dbFileName = "history_2026_01_24.sqlite3";
    /// <summary>
    /// Computed once, when the type is first used, under the app's data directory; both the loader
    /// and the history writer open this same file.
    /// </summary>
    public static string dbPath = System.IO.Path.Combine(FileSystem.AppDataDirectory, dbFileName);
    /// <summary>
    /// Selects only rows whose 部分 equals one fixed value, ordered by ID, so question positions
    /// follow ID order.
    /// </summary>
    public static string read_SQL = @"SELECT ""ID"", ""時代"", ""部分"", ""問題"", ""選択肢1"", ""選択肢2"", ""選択肢3"", ""選択肢4"", ""答え"", ""難易度"", ""解説""
                  FROM ""クイズ_問題""
                  WHERE ""部分"" = '縄文02_時代背景'
                  ORDER BY ""ID"";";
    /// <summary>
    /// Holds the number of the last pressed choice button; the Next handler sets it back to 0.
    /// </summary>
    public static int m_iSelectNumber = 0;
    /// <summary>
    /// Zero-based position into m_quizItems; 問題を出す treats a value equal to the item count as the
    /// end of the quiz.
    /// </summary>
    public static int m_i現在の問題の番号 = 0;
    public static int m_i正解数 = 0;
    public static int m_i不正解数 = 0;

    // 出題ログ用
    public static int[] m_i記録_問題ID = new int[10];
    /// <summary>
    /// Parallel to m_i記録_問題ID: slot i of every record array describes the question at position i.
    /// </summary>
    public static int[] m_i記録_選択した答え = new int[10];
    public static int[] m_i記録_正誤 = new int[10];
    public static string[] m_i記録_区分_時代 = new string[10];
    public static string[] m_i記録_区分_部分 = new string[10];
    public static int[] m_i記録_難易度 = new int[10];

    /// <summary>
    /// Static, so it is shared by every instance of the page; the loader clears it and refills it,
    /// and 答え合わせ writes SelectAnswer into its items.
    /// </summary>
    public static List<QuizItem> m_quizItems = new List<QuizItem>();

    /// <summary>
    /// The fields are static and would otherwise carry over from an earlier visit, so the counters
    /// and index are set to 0 for each new page.
    /// </summary>
    public Section_0100_200()
    {
        this.InitializeComponent();
        m_iSelectNumber = 0;
        m_i現在の問題の番号 = 0;
        m_i正解数 = 0;
        m_i不正解数 = 0;
    }

    /// <summary>
    /// Runs on every appearance; a load failure is only reported in an alert, and the quiz still
    /// starts with whatever the list holds.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        try
        {
            await LoadQuizItemsFromDatabaseAsync();
        }
        catch (Exception ex)
        {
            await DisplayAlert("DB読み込みエラー", ex.Message, "OK");
        }

        // If loading failed and the list is empty, the count is 0, so the index check sends the
        // page straight to the results view.
        問題を出す();
    }

    /// <summary>
    /// Throws when the file is missing, before the list is touched, so OnAppearing can show the
    /// message; the connection is read-only.
    /// </summary>
    async System.Threading.Tasks.Task LoadQuizItemsFromDatabaseAsync()
    {
        if (!System.IO.File.Exists(dbPath))
        {
            throw new System.IO.FileNotFoundException("データベースが見つかりません: " + dbPath);
        }

        m_quizItems.Clear();

        var csb = new SqliteConnectionStringBuilder
        {
            DataSource = dbPath,
            Mode = SqliteOpenMode.ReadOnly,
        };
        var connStr = csb.ToString();

        // The query runs on a pool thread, off the UI thread; the list is only used by the UI
        // after this await completes.
        await System.Threading.Tasks.Task.Run(() =>
        {
            using (var connection = new SqliteConnection(connStr))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = read_SQL;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A NULL ID becomes 0.
                            int id = reader["ID"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ID"]);
                            // The as-cast yields null for NULL or non-text values, which ?? turns
                            // into an empty string.
                            string section1 = reader["時代"] as string ?? string.Empty;
                            string section2 = reader["部分"] as string ?? string.Empty;
                            string question = reader["問題"] as string ?? string.Empty;
                            string choice1 = reader["選択肢1"] as string ?? string.Empty;
                            string choice2 = reader["選択肢2"] as string ?? string.Empty;
                            string choice3 = reader["選択肢3"] as string ?? string.Empty;
                            string choice4 = reader["選択肢4"] as string ?? string.Empty;
                            int answer = 0;
                            // Parsed through ToString, so integer or text storage both work: "3"
                            // gives 3, while NULL or non-numeric text leaves 0, which no button
                            // number matches and which the results show as "(不明)".
                            var ansObj = reader["答え"];
                            if (ansObj != null && ansObj != DBNull.Value)
                            {
                                if (int.TryParse(ansObj.ToString(), out int ansVal))
                                {
                                    answer = ansVal;
                                }
                            }
                            // Same parsing as the answer: a missing or unparsable value becomes 0.
                            int level = 0;
                            var levelObj = reader["難易度"];
                            if (levelObj != null && levelObj != DBNull.Value)
                            {
                                if (int.TryParse(levelObj.ToString(), out int lvlVal))
                                {
                                    level = lvlVal;
                                }
                            }
                            string explanation = reader["解説"] as string ?? string.Empty;

                            var item = new QuizItem(
                                id,
                                section1,
                                section2,
                                question,
                                choice1,
                                choice2,
                                choice3,
                                choice4,
                                answer,
                                level,
                                explanation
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
    /// Hides the question controls, shows the scrollable results area and fills it with one block
    /// per question, built from the items' stored choices.
    /// </summary>
    public void 結果を表示()
    {
        // 問題表示と回答UIを非表示にして、トップへもどるボタンを表示する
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

        // スクロール可能な結果表示領域を表示し、結果を書き込む
        結果ScrollView.IsVisible = true;
        結果Label.IsVisible = true;
        結果Label.Text = $"正解数: {m_i正解数} 不正解数: {m_i不正解数}";

        var fs = new Microsoft.Maui.Controls.FormattedString();
        fs.Spans.Add(new Microsoft.Maui.Controls.Span { Text = $"正解数: {m_i正解数}   不正解数: {m_i不正解数}\n" });
        // Draws a separator line of 40 box-drawing characters under the score line.
        fs.Spans.Add(new Microsoft.Maui.Controls.Span { Text = new string('─', 40) + "\n" });

        for (int i = 0; i < m_quizItems.Count; i++)
        {
            var it = m_quizItems[i];
            string correctText;
            // Maps the stored answer number 1 to 4 to its choice text; any other number shows
            // "(不明)".
            switch (it.Answer)
            {
                case 1:
                    correctText = it.Choice1;
                    break;
                case 2:
                    correctText = it.Choice2;
                    break;
                case 3:
                    correctText = it.Choice3;
                    break;
                case 4:
                    correctText = it.Choice4;
                    break;
                default:
                    correctText = "(不明)";
                    break;
            }
            string selectedText;
            // A question that was never answered has no button number 1 to 4 stored, so it shows
            // "未回答".
            switch (it.SelectAnswer)
            {
                case 1:
                    selectedText = it.Choice1;
                    break;
                case 2:
                    selectedText = it.Choice2;
                    break;
                case 3:
                    selectedText = it.Choice3;
                    break;
                case 4:
                    selectedText = it.Choice4;
                    break;
                default:
                    selectedText = "未回答";
                    break;
            }

            // Only the verdict and the chosen-answer spans get the colour: blue when the numbers
            // match, red otherwise.
            bool correct = (it.SelectAnswer == it.Answer);
            string judgement = correct ? "〇" : "×";
            var color = correct ? Colors.Blue : Colors.Red;

            fs.Spans.Add(new Microsoft.Maui.Controls.Span { Text = $"問題 {i + 1}: {it.Question}\n" });
            fs.Spans.Add(new Microsoft.Maui.Controls.Span { Text = "正解: " });
            fs.Spans.Add(new Microsoft.Maui.Controls.Span { Text = correctText + "\n" });

            fs.Spans.Add(new Microsoft.Maui.Controls.Span { Text = "判定: " });
            fs.Spans.Add(new Microsoft.Maui.Controls.Span { Text = judgement + "\n", TextColor = color });

            fs.Spans.Add(new Microsoft.Maui.Controls.Span { Text = "あなたの回答： " });
            fs.Spans.Add(new Microsoft.Maui.Controls.Span { Text = selectedText + "\n", TextColor = color });

            if (!string.IsNullOrWhiteSpace(it.Explanation))
            {
                fs.Spans.Add(new Microsoft.Maui.Controls.Span { Text = "解説: " + it.Explanation + "\n" });
            }

            fs.Spans.Add(new Microsoft.Maui.Controls.Span { Text = "\n" });
        }

        結果Label.FormattedText = fs;
        // Scrolls back to the top without animation; the returned task is not awaited.
        _ = 結果ScrollView.ScrollToAsync(0, 0, false);
    }

    /// <summary>
    /// Example with 5 items: index 2 shows "問題 3 / 5" with that item's four choices, and index 5
    /// reaches the count and switches to the results.
    /// </summary>
    public void 問題を出す()
    {
        int maxQuestions = m_quizItems.Count;

        if (m_i現在の問題の番号 >= maxQuestions)
        {
            結果を表示();
        }
        else
        {
            QuestionCountLabel.IsVisible = true;
            QuestionCountLabel.Text = $"問題 {m_i現在の問題の番号 + 1} / {maxQuestions}";
            QuestionLabel.Text = m_quizItems[m_i現在の問題の番号].Question;
            SelectButton1.Text = m_quizItems[m_i現在の問題の番号].Choice1;
            SelectButton2.Text = m_quizItems[m_i現在の問題の番号].Choice2;
            SelectButton3.Text = m_quizItems[m_i現在の問題の番号].Choice3;
            SelectButton4.Text = m_quizItems[m_i現在の問題の番号].Choice4;
            ResultLabel.IsVisible = false;
            解説Label.IsVisible = false;
            NextButton.IsVisible = false;

            // Re-enables the buttons that 答え合わせ disabled for the previous question.
            SelectButton1.IsEnabled = true;
            SelectButton2.IsEnabled = true;
            SelectButton3.IsEnabled = true;
            SelectButton4.IsEnabled = true;
        }
    }

    /// <summary>
    /// Called by the four choice handlers with their number; it shows the verdict, explanation and
    /// Next button.
    /// </summary>
    public void 答え合わせ(int selectNumber)
    {
        ResultLabel.IsVisible = true;
        解説Label.IsVisible = true;
        NextButton.IsVisible = true;

        // Disabling the choices means each question is scored only once, until Next loads the
        // following question.
        SelectButton1.IsEnabled = false;
        SelectButton2.IsEnabled = false;
        SelectButton3.IsEnabled = false;
        SelectButton4.IsEnabled = false;

        int correctAnswer = m_quizItems[m_i現在の問題の番号].Answer;
        if (selectNumber == correctAnswer)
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

        // 記録用配列に保存
        m_quizItems[m_i現在の問題の番号].SelectAnswer = selectNumber;
        // Records are indexed by question position, matching the 10-slot record arrays; later
        // answers are not recorded.
        if (m_i現在の問題の番号 >= m_i記録_問題ID.Length) return;
        m_i記録_問題ID[m_i現在の問題の番号] = m_quizItems[m_i現在の問題の番号].ID;
        m_i記録_選択した答え[m_i現在の問題の番号] = selectNumber;
        // Stored as 1 for correct and 0 for wrong, the form the history insert writes.
        m_i記録_正誤[m_i現在の問題の番号] = (selectNumber == correctAnswer) ? 1 : 0;
        m_i記録_区分_時代[m_i現在の問題の番号] = m_quizItems[m_i現在の問題の番号].時代;
        m_i記録_区分_部分[m_i現在の問題の番号] = m_quizItems[m_i現在の問題の番号].部分;
        m_i記録_難易度[m_i現在の問題の番号] = m_quizItems[m_i現在の問題の番号].難易度;
    }

    /// <summary>
    /// Does nothing when this page is the only one on the navigation stack, so no history is
    /// written in that case.
    /// </summary>
    async void OnSection_BackToTopButton(object sender, EventArgs e)
    {
        if (Navigation != null && Navigation.NavigationStack.Count > 1)
        {
            try
            {
                // A missing file only triggers an alert; the page is still popped below.
                if (!System.IO.File.Exists(dbPath))
                {
                    await DisplayAlert("DB書き込みエラー", "データベースが見つかりません: " + dbPath, "OK");
                }
                else
                {
                    var csbw = new SqliteConnectionStringBuilder
                    {
                        DataSource = dbPath,
                        Mode = SqliteOpenMode.ReadWrite,
                    };

                    using (var connection = new SqliteConnection(csbw.ToString()))
                    {
                        connection.Open();
                        using (var tx = connection.BeginTransaction())
                        {
                            using (var command = connection.CreateCommand())
                            {
                                // One parameterised command is reused for all rows; only the
                                // parameter values change per iteration.
                                command.CommandText = @"INSERT INTO ""クイズ_解答履歴"" (""問題ID"", ""選択した答え"", ""正誤"", ""区分_時代"", ""区分_部分"", ""難易度"")
                          VALUES (@id, @selected, @correct, @zidai, @section, @nanido);";

                                var pId = command.CreateParameter();
                                pId.ParameterName = "@id";
                                command.Parameters.Add(pId);

                                var pSelected = command.CreateParameter();
                                pSelected.ParameterName = "@selected";
                                command.Parameters.Add(pSelected);

                                var pCorrect = command.CreateParameter();
                                pCorrect.ParameterName = "@correct";
                                command.Parameters.Add(pCorrect);

                                var pZidai = command.CreateParameter();
                                pZidai.ParameterName = "@zidai";
                                command.Parameters.Add(pZidai);

                                var pSection = command.CreateParameter();
                                pSection.ParameterName = "@section";
                                command.Parameters.Add(pSection);

                                var pNanido = command.CreateParameter();
                                pNanido.ParameterName = "@nanido";
                                command.Parameters.Add(pNanido);

                                // Bounded by both the ten record slots and the item count: 7 items
                                // give 7 slots, 15 items give 10.
                                int recordCount = Math.Min(10, m_quizItems.Count);
                                for (int i = 0; i < recordCount; i++)
                                {
                                    // The arrays start zeroed, so a slot with both ID and choice
                                    // still 0 was never filled by 答え合わせ and is skipped.
                                    if (m_i記録_問題ID[i] == 0 && m_i記録_選択した答え[i] == 0)
                                    {
                                        continue;
                                    }

                                    pId.Value = m_i記録_問題ID[i];
                                    pSelected.Value = m_i記録_選択した答え[i];
                                    pCorrect.Value = m_i記録_正誤[i];
                                    // Null text slots are written as empty strings.
                                    pZidai.Value = m_i記録_区分_時代[i] ?? string.Empty;
                                    pSection.Value = m_i記録_区分_部分[i] ?? string.Empty;
                                    pNanido.Value = m_i記録_難易度[i];

                                    command.ExecuteNonQuery();
                                }

                                // All rows are committed together; if any insert throws, control
                                // leaves before Commit, the transaction is disposed without
                                // committing, and the error alert is shown.
                                tx.Commit();
                            }
                        }

                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("DB書き込みエラー", ex.Message, "OK");
            }

            // Runs after both success and an error alert, so leaving the page never depends on the
            // write.
            await Navigation.PopAsync();
        }
    }

    /// <summary>
    /// Clears the selection and advances the index; 問題を出す then shows the next question or the
    /// results.
    /// </summary>
    async void OnSection_NextButton(object sender, EventArgs e)
    {
        m_iSelectNumber = 0;
        m_i現在の問題の番号++;
        問題を出す();
    }

    /// <summary>
    /// Each of the four choice handlers differs only in the number it passes, 1 to 4, which is
    /// compared against the item's Answer.
    /// </summary>
    async void OnSection_Select1(object sender, EventArgs e)
    {
        m_iSelectNumber = 1;
        答え合わせ(m_iSelectNumber);
    }

    async void OnSection_Select2(object sender, EventArgs e)
    {
        m_iSelectNumber = 2;
        答え合わせ(m_iSelectNumber);
    }

    async void OnSection_Select3(object sender, EventArgs e)
    {
        m_iSelectNumber = 3;
        答え合わせ(m_iSelectNumber);
    }

    async void OnSection_Select4(object sender, EventArgs e)
    {
        m_iSelectNumber = 4;
        答え合わせ(m_iSelectNumber);
    }
}

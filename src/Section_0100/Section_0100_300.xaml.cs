/*
 * Loads quiz rows for one fixed section from a read-only SQLite file into a shared static list
 * each time the page appears, then shows them one question at a time. Tapping a choice grades it,
 * stores the choice on the item and copies it into ten-slot static record arrays indexed by
 * question number. The next button advances that index until it reaches the list count, and then
 * the view switches to a formatted summary of every question. The back button writes the filled
 * record slots into an answer-history table in one transaction and then pops the page. All state
 * is static and shared by every instance of the page, so the constructor resets the counters and
 * record arrays.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.Maui.Storage;

namespace pelneza.Section_0100
{
    public partial class Section_0100_300 : ContentPage
    {
      /// <summary>
      /// The database file is expected in the app data directory, and the full path is computed
      /// once, when the class is first initialized.
      /// </summary>
      public const string dbFileName = "history_2026_01_24.sqlite3";
      public static string dbPath = Path.Combine(FileSystem.AppDataDirectory, dbFileName);
      /// <summary>
      /// Only rows whose 部分 equals this one literal are read, and they are ordered by ID, so the
      /// question order on screen follows the ID order.
      /// </summary>
      public static string read_SQL =
      @"SELECT ""ID"", ""時代"", ""部分"", ""問題"", ""選択肢1"", ""選択肢2"", ""選択肢3"", ""選択肢4"", ""答え"", ""難易度"", ""解説""
        FROM ""クイズ_問題""
        WHERE ""部分"" = '縄文03_文化'
        ORDER BY ""ID"";";

    
      /// <summary>
      /// Holds the last tapped choice, 1 to 4, or 0 for none. The select handlers set it and the
      /// next handler resets it.
      /// </summary>
      public static int m_iSelectNumber  = 0;
      /// <summary>
      /// Zero-based index of the question on screen. It indexes both m_quizItems and the record
      /// arrays.
      /// </summary>
      public static int m_i現在の問題の番号 = 0;

      public static int m_i正解数 = 0;
      public static int m_i不正解数 = 0;
      /// <summary>
      /// The record arrays hold ten slots each. A question at index 10 or above is still graded and
      /// counted but not recorded. A slot whose ID and selected answer are both 0 counts as
      /// unanswered when the history is written.
      /// </summary>
      public static int[] m_i記録_問題ID  = new int[10];
      public static int[] m_i記録_選択した答え  = new int[10];
      public static int[] m_i記録_正誤   = new int[10];
      public static string[] m_i記録_区分_時代  = new string[10];
      public static string[] m_i記録_区分_部分  = new string[10];
      public static int[] m_i記録_難易度   = new int[10];


      /// <summary>
      /// Filled by LoadQuizItemsFromDatabaseAsync and read by 問題を出す, 答え合わせ and 結果を表示.
      /// </summary>
      public static List<QuizItem> m_quizItems = new List<QuizItem>();

      /// <summary>
      /// The statics outlive any single page, so each new instance starts a quiz with zero counts
      /// and empty records.
      /// </summary>
      public Section_0100_300()
            {
            InitializeComponent();

            m_iSelectNumber = 0;
            m_i現在の問題の番号 = 0;
            m_i正解数 = 0;
            m_i不正解数 = 0;

            Array.Clear(m_i記録_問題ID, 0, m_i記録_問題ID.Length);
            Array.Clear(m_i記録_選択した答え, 0, m_i記録_選択した答え.Length);
            Array.Clear(m_i記録_正誤, 0, m_i記録_正誤.Length);
            Array.Clear(m_i記録_区分_時代, 0, m_i記録_区分_時代.Length);
            Array.Clear(m_i記録_区分_部分, 0, m_i記録_区分_部分.Length);
            Array.Clear(m_i記録_難易度, 0, m_i記録_難易度.Length);
            }

        /// <summary>
        /// If loading fails, the alert is shown and 問題を出す still runs. With an empty list the count
        /// is 0, so index 0 &gt;= 0 goes straight to the summary with zero counts.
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

            問題を出す();
            }
       
       private async Task LoadQuizItemsFromDatabaseAsync()
            {

            // A missing file throws here, and OnAppearing catches it and shows the message.
            if (!File.Exists(dbPath))
                {
                throw new FileNotFoundException("データベースが見つかりません: " + dbPath);
                }

            // Clearing first means each appearance rebuilds the list rather than appending
            // duplicate rows.
            m_quizItems.Clear();

            var connectionStringBuilder = new SqliteConnectionStringBuilder
                {
                DataSource = dbPath,
                Mode = SqliteOpenMode.ReadOnly
                };

            var connectionString = connectionStringBuilder.ToString();

            // The synchronous reader runs on a worker thread. The await means 問題を出す reads the list
            // only after every row has been added.
            await Task.Run(() =>
                {
                using (var connection = new SqliteConnection(connectionString))
                    {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                        {
                        command.CommandText = read_SQL;

                        using (var reader = command.ExecuteReader())
                            {
                            while (reader.Read())
                                {
                                // A null ID becomes 0.
                                int id = reader["ID"] != DBNull.Value ? Convert.ToInt32(reader["ID"]) : 0;
                                // A null or non-text column value becomes an empty string here and
                                // for the other text columns.
                                string 時代 = reader["時代"] as string ?? string.Empty;
                                string 部分 = reader["部分"] as string ?? string.Empty;
                                string question = reader["問題"] as string ?? string.Empty;
                                string o1 = reader["選択肢1"] as string ?? string.Empty;
                                string o2 = reader["選択肢2"] as string ?? string.Empty;
                                string o3 = reader["選択肢3"] as string ?? string.Empty;
                                string o4 = reader["選択肢4"] as string ?? string.Empty;

                                // The answer is parsed from ToString, so both an integer column
                                // and numeric text work. For example, "3" gives 3, while null or
                                // "c" leaves 0, which never equals a choice from 1 to 4, so that
                                // question is always graded wrong.
                                int answer = 0;
                                var vAnswer = reader["答え"];
                                if (vAnswer != null && vAnswer != DBNull.Value)
                                    {
                                    int tmpAnswer;
                                    if (int.TryParse(vAnswer.ToString(), out tmpAnswer)) answer = tmpAnswer;
                                    }

                                // Difficulty is parsed the same way and defaults to 0.
                                int 難易度 = 0;
                                var v = reader["難易度"];
                                if (v != null && v != DBNull.Value)
                                    {
                                    int tmp;
                                    if (int.TryParse(v.ToString(), out tmp)) 難易度 = tmp;
                                    }

                                string expl = reader["解説"] as string ?? string.Empty;

                                var item = new QuizItem(
                                    id,
                                    時代,
                                    部分,
                                    question,
                                    o1, o2, o3, o4,
                                    answer,
                                    難易度,
                                    expl
                                    );
                                m_quizItems.Add(item);
                                }
                            }
                        }

                    connection.Close();
                    }
                });
            }


        /// <summary>
        /// Hides the question, choices and feedback, shows the back button and results area, and
        /// builds one FormattedString listing every loaded question.
        /// </summary>
        public void 結果を表示()
            {
            // 問題・回答ラベルは非表示にして結果ラベルを有効化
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

            結果ScrollView.IsVisible = true;
            結果Label.IsVisible = true;
            結果Label.Text = $"正解数: {m_i正解数} 不正解数: {m_i不正解数}";

            // 各問題の結果を生成して FormattedText に詰める
            var fmt = new Microsoft.Maui.Controls.FormattedString();

            // The first span is a header line with both counts, and the second is a rule of 40
            // box-drawing characters.
            fmt.Spans.Add(new Microsoft.Maui.Controls.Span { Text = $"正解数: {m_i正解数}   不正解数: {m_i不正解数}\n" });
            fmt.Spans.Add(new Microsoft.Maui.Controls.Span { Text = new string('─', 40) + "\n" });

            // Walks every loaded item, not only the first ten recorded ones, so the summary can
            // list more questions than the history table receives.
            for (int i = 0; i < m_quizItems.Count; i++)
                {
                var q = m_quizItems[i];
                string correctText;
                // An Answer outside 1 to 4, such as the 0 from an unparsable value, shows as (不明).
                switch (q.Answer)
                    {
                    case 1: correctText = q.Choice1; break;
                    case 2: correctText = q.Choice2; break;
                    case 3: correctText = q.Choice3; break;
                    case 4: correctText = q.Choice4; break;
                    default: correctText = "(不明)"; break;
                    }

                string selectedText;
                // A SelectAnswer outside 1 to 4 shows as 未回答.
                switch (q.SelectAnswer)
                    {
                    case 1: selectedText = q.Choice1; break;
                    case 2: selectedText = q.Choice2; break;
                    case 3: selectedText = q.Choice3; break;
                    case 4: selectedText = q.Choice4; break;
                    default: selectedText = "未回答"; break;
                    }

                int AnswerNo = q.Answer;
                string check = q.SelectAnswer == AnswerNo ? "〇" : "×";
                // Blue marks a matching number and red a mismatch. The color is applied to both
                // the mark span and the chosen-text span.
                var color = q.SelectAnswer == AnswerNo ? Microsoft.Maui.Graphics.Colors.Blue : Microsoft.Maui.Graphics.Colors.Red;

                fmt.Spans.Add(new Microsoft.Maui.Controls.Span { Text = $"問題 {i + 1}: {q.Question}\n" });
                fmt.Spans.Add(new Microsoft.Maui.Controls.Span { Text = $"正解: " });

                fmt.Spans.Add(new Microsoft.Maui.Controls.Span { Text = $"{correctText}\n" });


                fmt.Spans.Add(new Microsoft.Maui.Controls.Span { Text = $"判定: " });
                fmt.Spans.Add(new Microsoft.Maui.Controls.Span { Text = $"{check}\n", TextColor = color });

                fmt.Spans.Add(new Microsoft.Maui.Controls.Span { Text = $"あなたの回答： " });
                fmt.Spans.Add(new Microsoft.Maui.Controls.Span { Text = $"{selectedText}\n", TextColor = color });
                // The explanation line is added only when the text is not blank.
                if (!string.IsNullOrWhiteSpace(q.Explanation))
                    {
                    fmt.Spans.Add(new Microsoft.Maui.Controls.Span { Text = $"解説: {q.Explanation}\n" });
                    }
                fmt.Spans.Add(new Microsoft.Maui.Controls.Span { Text = "\n" });
                }

            結果Label.FormattedText = fmt;

            // 結果 ScrollView を先頭へスクロールして読みやすくする
            _ = 結果ScrollView.ScrollToAsync(0, 0, false);

            }

        /// <summary>
        /// Called after loading and after each next tap. The index is advanced by the caller, not
        /// here.
        /// </summary>
        public void 問題を出す()
            {

            int iMaxIndex = m_quizItems.Count;

            // For example, with 5 items, the fifth next tap raises the index to 5, and 5 >= 5
            // shows the summary instead of indexing past the list.
            if (m_i現在の問題の番号 >= iMaxIndex)
                {
                結果を表示();
                return;
                }

            // 問題数を表示
            QuestionCountLabel.IsVisible = true;
            QuestionCountLabel.Text = $"問題 {m_i現在の問題の番号 + 1} / {iMaxIndex}";


            // 問題文と選択肢を表示
            QuestionLabel.Text = m_quizItems[m_i現在の問題の番号].Question;
            SelectButton1.Text = m_quizItems[m_i現在の問題の番号].Choice1;
            SelectButton2.Text = m_quizItems[m_i現在の問題の番号].Choice2;
            SelectButton3.Text = m_quizItems[m_i現在の問題の番号].Choice3;
            SelectButton4.Text = m_quizItems[m_i現在の問題の番号].Choice4;

            ResultLabel.IsVisible = false;
            解説Label.IsVisible = false;
            NextButton.IsVisible = false;

            // Re-enables the choice buttons that 答え合わせ disabled for the previous question.
            SelectButton1.IsEnabled = true;
            SelectButton2.IsEnabled = true;
            SelectButton3.IsEnabled = true;
            SelectButton4.IsEnabled = true;
            }

        /// <summary>
        /// Disabling all four buttons limits each question to one graded answer until next is
        /// tapped.
        /// </summary>
        public void 答え合わせ(int selectNumber)
            {

            // 結果、解説、次へボタンを表示
            ResultLabel.IsVisible = true;
            解説Label.IsVisible = true;
            NextButton.IsVisible = true;

            SelectButton1.IsEnabled = false;
            SelectButton2.IsEnabled = false;
            SelectButton3.IsEnabled = false;
            SelectButton4.IsEnabled = false;
            
            // selectNumber is 1 to 4 from the handlers and is compared directly with the stored
            // Answer number.
            int iAnswerNumber = m_quizItems[m_i現在の問題の番号].Answer;

            if (selectNumber == iAnswerNumber)
                {
                ResultLabel.Text = "正解です！おめでとうございます！";
                m_i正解数 += 1;
                }
            else
                {
                ResultLabel.Text = "不正解です。もう一度挑戦してください。";
                m_i不正解数 += 1;
                }

            解説Label.Text = "解説：" + m_quizItems[m_i現在の問題の番号].Explanation;

            // Stored on the item so 結果を表示 can show the chosen text later.
            m_quizItems[m_i現在の問題の番号].SelectAnswer = selectNumber;

            // For example, index 12 with 10 slots skips recording entirely.
            if (m_i現在の問題の番号 < m_i記録_問題ID.Length)
                {
                m_i記録_問題ID[m_i現在の問題の番号] = m_quizItems[m_i現在の問題の番号].ID;
                m_i記録_選択した答え[m_i現在の問題の番号] = selectNumber;
                // 1 means correct and 0 means wrong.
                m_i記録_正誤[m_i現在の問題の番号] = (selectNumber == iAnswerNumber) ? 1 : 0;
                m_i記録_区分_時代[m_i現在の問題の番号] = m_quizItems[m_i現在の問題の番号].時代;
                m_i記録_区分_部分[m_i現在の問題の番号] = m_quizItems[m_i現在の問題の番号].部分;
                m_i記録_難易度[m_i現在の問題の番号] = m_quizItems[m_i現在の問題の番号].難易度;
                }
            }
            




        /// <summary>
        /// Runs only when there is a page to return to. Otherwise nothing is written and no
        /// navigation happens.
        /// </summary>
        async void OnSection_BackToTopButton(object sender, EventArgs e)
            {
            // 一つ前のページに戻す（存在すれば）
            if (this.Navigation != null && this.Navigation.NavigationStack.Count > 1)
                {
                // 解答履歴を保存するデータベース (SQLite) が存在するかを事前チェックする 

                try
                    {
                    // With the file missing, an alert is shown and nothing is written, but the
                    // page still pops below.
                    if (!File.Exists(dbPath))
                        {
                        await DisplayAlert("DB書き込みエラー", "データベースが見つかりません: " + dbPath, "OK");

                        }
                    else
                        {
                        // データベース (SQLite) への書き込み処理
                        var connectionStringBuilder = new SqliteConnectionStringBuilder
                            {
                            DataSource = dbPath,
                            Mode = SqliteOpenMode.ReadWrite
                            };

                        // Unlike loading, this write runs synchronously on the UI thread.
                        using (var connection = new SqliteConnection(connectionStringBuilder.ToString()))
                            {
                            connection.Open();

                            // トランザクションで複数行を安全に挿入 (Commit 後に Close)
                            using (var transaction = connection.BeginTransaction())
                                {
                                // 10問まで処理（配列サイズと m_quizItems.Count の小さい方で打ち止め）
                                int iCount = Math.Min(10, m_quizItems.Count);

                                // One command with six parameters is reused, and only the values
                                // change per row.
                                using (var command = connection.CreateCommand())
                                    {
                                    command.CommandText =
                                    @"INSERT INTO ""クイズ_解答履歴"" (""問題ID"", ""選択した答え"", ""正誤"", ""区分_時代"", ""区分_部分"", ""難易度"")
                          VALUES (@id, @selected, @correct, @zidai, @section, @nanido);";

                                    // パラメータを事前に宣言して再利用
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

                                    // Writes slots 0 to min(10, count) - 1 whether or not the quiz
                                    // was finished.
                                    for (int count = 0; count < iCount; count++)
                                        {
                                        // まだ回答していない（初期値0）な記録はスキップ
                                        if (m_i記録_問題ID[count] == 0 && m_i記録_選択した答え[count] == 0)
                                            {
                                            // Unanswered slots are skipped, so leaving after three
                                            // answers inserts three rows.
                                            continue;
                                            }

                                        pId.Value = m_i記録_問題ID[count];
                                        pSelected.Value = m_i記録_選択した答え[count];
                                        pCorrect.Value = m_i記録_正誤[count];
                                        // Slots never written hold null strings, which are stored
                                        // as empty strings.
                                        pZidai.Value = m_i記録_区分_時代[count] ?? string.Empty;
                                        pSection.Value = m_i記録_区分_部分[count] ?? string.Empty;
                                        pNanido.Value = m_i記録_難易度[count];

                                        command.ExecuteNonQuery();
                                        }
                                    }

                                // If any insert throws, Commit is never reached and disposing the
                                // transaction discards the inserted rows. The catch below shows
                                // the error and the page still pops.
                                transaction.Commit();
                                connection.Close();
                                }
                            }
                        }
                    }
                catch (Exception ex)
                    {
                    await DisplayAlert("DB書き込みエラー", ex.Message, "OK");
                    }

                // 前のページに戻る
                await this.Navigation.PopAsync();

                }
    
            }

        /// <summary>
        /// The index must be advanced before 問題を出す, since that method reads the current index to
        /// pick the next question or end the quiz.
        /// </summary>
        async void OnSection_NextButton(object sender, EventArgs e)
        {
        // 押下状況を初期化 
        Section_0100_300.m_iSelectNumber = 0;

        // 問題番号の増加（これを忘れると同じページが繰り返し表示される件が発生するため注意）
        m_i現在の問題の番号 += 1;

        // 次の問題を出す
        問題を出す();

        
        }

        /// <summary>
        /// Each select handler records its fixed choice number in the shared field and grades it at
        /// once.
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
}

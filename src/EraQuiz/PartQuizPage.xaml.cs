using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.Maui.Controls;

namespace pelneza.EraQuiz;

public partial class PartQuizPage : ContentPage
{
    //------------------------------------
    // フィールド
    //------------------------------------
    private readonly int eraIndex;
    private readonly int partIndex;

    public const string dbFileName = "history_2026_01_24.sqlite3";
    public static string dbPath = Path.Combine(FileSystem.AppDataDirectory, dbFileName);

    public static int m_iSelectNumber = 0;  //選択した答えの番号
    public static int m_i現在の問題の番号 = 0;
    public static int m_i正解数 = 0;
    public static int m_i不正解数 = 0;

    public static int[] m_i記録_問題ID = new int[10];
    public static int[] m_i記録_選択した答え = new int[10];
    public static int[] m_i記録_正誤 = new int[10];
    public static string[] m_i記録_区分_時代 = new string[10];
    public static string[] m_i記録_区分_部分 = new string[10];
    public static int[] m_i記録_難易度 = new int[10];

    public static List<QuizItem> m_quizItems = new();

    //　フィールドで保持
    private static string m_targetFont;
    private static double m_targetSize;

    //------------------------------------
    // コンストラクタ
    //------------------------------------
    public PartQuizPage(int eraIndex, int partIndex)
    {
        InitializeComponent();

        this.eraIndex = eraIndex;
        this.partIndex = partIndex;

        TitleLabel.Text = SectionData.EraNames[eraIndex];
        CategoryLabel.Text = "区分：" + SectionData.PartNames[eraIndex, partIndex];

        // 変数初期化
        m_iSelectNumber = 0;
        m_i現在の問題の番号 = 0;
        m_i正解数 = 0;
        m_i不正解数 = 0;

        // 設定からフォントと文字サイズを読み込む
        gSetting.LoadSettings();
        m_targetFont = gSetting.m_フォント名;
        m_targetSize = gSetting.m_文字の大きさ;
    }

    //------------------------------------
    // ページ表示時にDBからロード（非同期）
    //------------------------------------
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await LoadQuizItemsAsync();
        問題を出す();
    }

    private async Task LoadQuizItemsAsync()
    {
        string category = SectionData.PartNames[eraIndex, partIndex];
        string sql = @"
            SELECT ""ID"", ""時代"", ""部分"", ""問題"", ""選択肢1"", ""選択肢2"", ""選択肢3"", ""選択肢4"", ""答え"", ""難易度"", ""解説""
            FROM ""クイズ_問題""
            WHERE ""部分"" = @part
            ORDER BY ""ID"";";

        // 1) 同じフォルダ優先（新規インストール直後の AppDataDirectory）
        string primaryPath = dbPath;
        string fallback = Path.Combine(Environment.CurrentDirectory, dbFileName);
        string usePath = primaryPath;
        if (!File.Exists(primaryPath))
        {
#if DEBUG
            Debug.WriteLine($"[DEBUG] DB not found at {primaryPath}. Using fallback at {fallback}");
#endif
            usePath = fallback;
        }

        // 2) プライマリ／フォールバックで読み込みを試す（存在しない場合は SqliteException を例外で知らせる）
        try
        {
            await LoadFromDatabase(usePath, sql, category);
        }
        catch (Exception ex)
        {
            _ = ex; // ログのみ
#if DEBUG
            Debug.WriteLine($"[DEBUG] Failed to load DB at {usePath}: {ex.Message}");
#endif
            // プライマリが壊れているならフォールバックを試す
            if (usePath != fallback && File.Exists(fallback))
            {
                try
                {
                    await LoadFromDatabase(fallback, sql, category);
                }
                catch (Exception ex2)
                {
                    _ = ex2;
#if DEBUG
                    Debug.WriteLine($"[DEBUG] Fallback DB also failed: {ex2.Message}");
#endif
                }
            }
        }
    }

    private async Task LoadFromDatabase(string path, string sql, string category)
    {
        m_quizItems.Clear();

        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = SqliteOpenMode.ReadOnly
        };

        await Task.Run(() =>
        {
            using var conn = new SqliteConnection(builder.ToString());
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@part", category ?? string.Empty);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var item = new QuizItem(
                    id: Convert.ToInt32(reader["ID"]),
                    zidai: reader["時代"] as string ?? "",
                    section: reader["部分"] as string ?? "",
                    question: reader["問題"] as string ?? "",
                    choice1: reader["選択肢1"] as string ?? "",
                    choice2: reader["選択肢2"] as string ?? "",
                    choice3: reader["選択肢3"] as string ?? "",
                    choice4: reader["選択肢4"] as string ?? "",
                    answer: Convert.ToInt32(reader["答え"]),
                    nanido: Convert.ToInt32(reader["難易度"]),
                    explanation: reader["解説"] as string ?? ""
                );
                m_quizItems.Add(item);
            }
        });
    }
    //------------------------------------
    // 問題の出力
    //------------------------------------
    public void 結果を表示()
    {
        // 全問終了
        QuestionLabel.Text = "全問終了しました！お疲れ様でした！";
        QuestionLabel.IsVisible = false;
        トップへもどるButton.IsVisible = true;

        SelectButton1.IsVisible = false;
        SelectButton2.IsVisible = false;
        SelectButton3.IsVisible = false;
        SelectButton4.IsVisible = false;
        ResultLabel.IsVisible = false;
        あなたの答えLabel.IsVisible = false;
        正解Label.IsVisible = false;
        解説Label.IsVisible = false;
        NextButton.IsVisible = false;

        // 結果表示用ラベルの表示
        結果ScrollView.IsVisible = true;
        結果Label.IsVisible = true;
        結果Label.Text = $"正解数: {m_i正解数} 不正解数: {m_i不正解数}";

        // 各問題の結果を追加
        var formatted = new FormattedString();

        // フォント、文字サイズは設定の指定
        string fontFamily = gSetting.m_フォント名 ?? "MS Gothic";
        double fontSize = gSetting.m_文字の大きさ;

        formatted.Spans.Add(new Span
        {
            Text = $"正解数: {m_i正解数}   不正解数: {m_i不正解数}\n",
            FontFamily = fontFamily,
            FontSize = fontSize
        });

        formatted.Spans.Add(new Span
        {
            Text = new string('─', 40) + "\n",
            FontFamily = fontFamily,
            FontSize = fontSize
        });

        for (int i = 0; i < m_quizItems.Count; i++)
        {
            var it = m_quizItems[i];

            string correctText = it.Answer switch
            {
                1 => it.Choice1,
                2 => it.Choice2,
                3 => it.Choice3,
                4 => it.Choice4,
                _ => "(不明)"
            };

            string yourText = it.SelectAnswer switch
            {
                1 => it.Choice1,
                2 => it.Choice2,
                3 => it.Choice3,
                4 => it.Choice4,
                _ => "未回答"
            };

            int correctNumber = it.Answer;
            string mark = (it.SelectAnswer == correctNumber) ? "〇" : "×";
            Color color = (it.SelectAnswer == correctNumber) ? Colors.Blue : Colors.Red;

            formatted.Spans.Add(new Span
            {
                Text = $"問題 {i + 1}: {it.Question}\n",
                FontFamily = fontFamily,
                FontSize = fontSize
            });
            formatted.Spans.Add(new Span
            {
                Text = $"判定: ",
                FontFamily = fontFamily,
                FontSize = fontSize
            });
            formatted.Spans.Add(new Span
            {
                Text = $"{mark}\n",
                TextColor = color,
                FontFamily = fontFamily,
                FontSize = fontSize
            });
            formatted.Spans.Add(new Span
            {
                Text = $"あなたの回答： ",
                FontFamily = fontFamily,
                FontSize = fontSize
            });
            formatted.Spans.Add(new Span
            {
                Text = $"{yourText}\n",
                TextColor = color,
                FontFamily = fontFamily,
                FontSize = fontSize
            });
            formatted.Spans.Add(new Span
            {
                Text = $"正解： ",
                FontFamily = fontFamily,
                FontSize = fontSize
            });
            formatted.Spans.Add(new Span
            {
                Text = $"{correctText}\n",
                TextColor = color,
                FontFamily = fontFamily,
                FontSize = fontSize
            });
            if (!string.IsNullOrWhiteSpace(it.Explanation))
            {
                formatted.Spans.Add(new Span
                {
                    Text = $"解説: {it.Explanation}\n",
                    FontFamily = fontFamily,
                    FontSize = fontSize
                });
            }

            formatted.Spans.Add(new Span
            {
                Text = "\n",
                FontSize = fontSize
            });
        }

        結果Label.FormattedText = formatted;

        結果ScrollView.ScrollToAsync(0, 0, false);
    }
    public void 問題を出す()
    {
        gSound.PlayMp3InNewThread("SE_01_syutsudai.mp3");

        あなたの答えLabel.TextColor = Colors.Black;    // ここで色をリセット

        int quizCount = m_quizItems.Count;
        if (m_i現在の問題の番号 >= quizCount)
        {
            結果を表示();
            return;
        }

        QuestionCountLabel.IsVisible = true;
        // フォントサイズを設定
        QuestionCountLabel.FontFamily = m_targetFont;
        QuestionCountLabel.FontSize = m_targetSize;
        QuestionCountLabel.Text = $"問題 {m_i現在の問題の番号 + 1} / {quizCount}";

        QuestionLabel.FontFamily = m_targetFont;
        QuestionLabel.FontSize = m_targetSize;
        QuestionLabel.Text = m_quizItems[m_i現在の問題の番号].Question;

        SelectButton1.FontFamily = m_targetFont;
        SelectButton1.FontSize = m_targetSize;
        SelectButton1.Text = m_quizItems[m_i現在の問題の番号].Choice1;

        SelectButton2.FontFamily = m_targetFont;
        SelectButton2.FontSize = m_targetSize;
        SelectButton2.Text = m_quizItems[m_i現在の問題の番号].Choice2;

        SelectButton3.FontFamily = m_targetFont;
        SelectButton3.FontSize = m_targetSize;
        SelectButton3.Text = m_quizItems[m_i現在の問題の番号].Choice3;

        SelectButton4.FontFamily = m_targetFont;
        SelectButton4.FontSize = m_targetSize;
        SelectButton4.Text = m_quizItems[m_i現在の問題の番号].Choice4;

        ResultLabel.FontFamily = m_targetFont;
        ResultLabel.FontSize = m_targetSize;

        あなたの答えLabel.FontFamily = m_targetFont;
        あなたの答えLabel.FontSize = m_targetSize;

        正解Label.FontFamily = m_targetFont;
        正解Label.FontSize = m_targetSize;

        解説Label.FontFamily = m_targetFont;
        解説Label.FontSize = m_targetSize;

        ResultLabel.IsVisible = false;
        あなたの答えLabel.IsVisible = false;
        正解Label.IsVisible = false;
        解説Label.IsVisible = false;
        NextButton.IsVisible = false;

        SelectButton1.IsEnabled = true;
        SelectButton2.IsEnabled = true;
        SelectButton3.IsEnabled = true;
        SelectButton4.IsEnabled = true;
    }

    //------------------------------------
    // 答え合わせ
    //------------------------------------
    public void 答え合わせ(int selectNumber)
    {
        ResultLabel.IsVisible = true;
        あなたの答えLabel.IsVisible = true;
        正解Label.IsVisible = true;
        解説Label.IsVisible = true;
        NextButton.IsVisible = true;

        SelectButton1.IsEnabled = false;
        SelectButton2.IsEnabled = false;
        SelectButton3.IsEnabled = false;
        SelectButton4.IsEnabled = false;

        int correctNumber = m_quizItems[m_i現在の問題の番号].Answer;

        if (selectNumber == correctNumber)
        {
            ResultLabel.Text = "正解です！おめでとうございます！";
            m_i正解数++;
            gSound.PlayMp3InNewThread("SE_02_seikai.mp3");
            あなたの答えLabel.TextColor = Colors.Blue;
        }
        else
        {
            ResultLabel.Text = "不正解です。もう一度挑戦してください。";
            m_i不正解数++;
            gSound.PlayMp3InNewThread("SE_03_fuseikai.mp3");
            あなたの答えLabel.TextColor = Colors.Red;
        }

        string myAnswerText;
        switch (selectNumber)
        {
            case 1: myAnswerText = m_quizItems[m_i現在の問題の番号].Choice1; break;
            case 2: myAnswerText = m_quizItems[m_i現在の問題の番号].Choice2; break;
            case 3: myAnswerText = m_quizItems[m_i現在の問題の番号].Choice3; break;
            case 4: myAnswerText = m_quizItems[m_i現在の問題の番号].Choice4; break;
            default: myAnswerText = "(不明)"; break;
        }
        あなたの答えLabel.Text = "あなたの答え：" + myAnswerText;

        string correctText;
        switch (correctNumber)
        {
            case 1: correctText = m_quizItems[m_i現在の問題の番号].Choice1; break;
            case 2: correctText = m_quizItems[m_i現在の問題の番号].Choice2; break;
            case 3: correctText = m_quizItems[m_i現在の問題の番号].Choice3; break;
            case 4: correctText = m_quizItems[m_i現在の問題の番号].Choice4; break;
            default: correctText = "(不明)"; break;
        }
        正解Label.Text = "正解：" + correctText;

        解説Label.Text = "解説：" + m_quizItems[m_i現在の問題の番号].Explanation;

        // 記録
        m_quizItems[m_i現在の問題の番号].SelectAnswer = selectNumber;

        // 履歴用の記録は最初の 10 問のみ（記録用配列の大きさまで）
        if (m_i現在の問題の番号 >= m_i記録_問題ID.Length) return;
        m_i記録_問題ID[m_i現在の問題の番号] = m_quizItems[m_i現在の問題の番号].ID;
        m_i記録_選択した答え[m_i現在の問題の番号] = selectNumber;
        m_i記録_正誤[m_i現在の問題の番号] = (selectNumber == correctNumber) ? 1 : 0;
        m_i記録_区分_時代[m_i現在の問題の番号] = m_quizItems[m_i現在の問題の番号].時代;
        m_i記録_区分_部分[m_i現在の問題の番号] = m_quizItems[m_i現在の問題の番号].部分;
        m_i記録_難易度[m_i現在の問題の番号] = m_quizItems[m_i現在の問題の番号].難易度;
    }

    //------------------------------------
    // ボタンイベント
    //------------------------------------
    async void OnSection_BackToTopButton(object sender, EventArgs e)
    {
        if (Navigation != null && Navigation.NavigationStack.Count > 1)
        {
            // 解答履歴の書き込み
            try
            {
                if (!File.Exists(dbPath))
                {
                    await DisplayAlert("DB書き込みエラー", $"データベースが見つかりません: {dbPath}", "OK");
                }
                else
                {
                    var sb = new SqliteConnectionStringBuilder
                    {
                        DataSource = dbPath,
                        Mode = SqliteOpenMode.ReadWrite
                    };

                    using var conn = new SqliteConnection(sb.ToString());
                    conn.Open();
                    using var tx = conn.BeginTransaction();

                    using var cmd = conn.CreateCommand();
                    cmd.CommandText = @"INSERT INTO ""クイズ_解答履歴"" (""問題ID"", ""選択した答え"", ""正誤"", ""区分_時代"", ""区分_部分"", ""難易度"")
                          VALUES (@id, @selected, @correct, @zidai, @section, @nanido);";

                    var pId = cmd.CreateParameter(); pId.ParameterName = "@id"; cmd.Parameters.Add(pId);
                    var pSelected = cmd.CreateParameter(); pSelected.ParameterName = "@selected"; cmd.Parameters.Add(pSelected);
                    var pCorrect = cmd.CreateParameter(); pCorrect.ParameterName = "@correct"; cmd.Parameters.Add(pCorrect);
                    var pZidai = cmd.CreateParameter(); pZidai.ParameterName = "@zidai"; cmd.Parameters.Add(pZidai);
                    var pSection = cmd.CreateParameter(); pSection.ParameterName = "@section"; cmd.Parameters.Add(pSection);
                    var pNanido = cmd.CreateParameter(); pNanido.ParameterName = "@nanido"; cmd.Parameters.Add(pNanido);

                    int count = Math.Min(10, m_quizItems.Count);
                    for (int i = 0; i < count; i++)
                    {
                        // 空の記録は書き込まない
                        if (m_i記録_問題ID[i] == 0 && m_i記録_選択した答え[i] == 0) continue;

                        pId.Value = m_i記録_問題ID[i];
                        pSelected.Value = m_i記録_選択した答え[i];
                        pCorrect.Value = m_i記録_正誤[i];
                        pZidai.Value = m_i記録_区分_時代[i] ?? string.Empty;
                        pSection.Value = m_i記録_区分_部分[i] ?? string.Empty;
                        pNanido.Value = m_i記録_難易度[i];

                        cmd.ExecuteNonQuery();
                    }

                    tx.Commit();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("DB書き込みエラー", ex.Message, "OK");
            }

            await Navigation.PopAsync();
        }
    }

    async void OnSection_NextButton(object sender, EventArgs e)
    {
        m_iSelectNumber = 0;
        m_i現在の問題の番号++;
        問題を出す();
    }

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

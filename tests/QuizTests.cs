/*
 * Drives the quiz through AppRun's typed lines: on the title page, 1 starts the quiz; on the era
 * page, 1 picks the first era; on the parts page, 1 opens its first part. On each question a
 * number answers it, and 5 on the result page goes on. The tests check the printed pages, the
 * sounds the audio player prints, and the rows in the app-data database or the packaged one.
 */
using Microsoft.Data.Sqlite;

namespace pelneza.Tests;

public class QuizTests
{
    [Fact]
    public void APart_IsPlayedThrough_AndEachAnswerIsRecorded()
    {
        using var app = new AppRun();
        app.Start();
        app.Type("1");
        app.Type("1");

        var first = app.Type("1");
        Assert.Contains("問題 1 / 3", first);
        Assert.Contains("縄文時代の人々が、食べ終えた貝殻や動物の骨などを捨てた場所の跡を何というか。", first);
        Assert.True(app.Prints("♪ SE_01_syutsudai.mp3 音量 0.5"));

        // Choice 1 is right for question 1, so the result page shows the correct-answer message,
        // both answers and the explanation.
        var right = app.Type("1");
        foreach (var text in new[] { "正解です！おめでとうございます！", "あなたの答え：貝塚", "正解：貝塚", "解説：貝塚からは" })
            Assert.Contains(text, right);
        Assert.True(app.Prints("♪ SE_02_seikai.mp3 音量 0.5"));

        Assert.Contains("問題 2 / 3", app.Type("5"));
        var wrong = app.Type("1");
        foreach (var text in new[] { "不正解です。もう一度挑戦してください。", "あなたの答え：寝殿造", "正解：竪穴住居" })
            Assert.Contains(text, wrong);
        Assert.True(app.Prints("♪ SE_03_fuseikai.mp3 音量 0.5"));

        app.Type("5");
        app.Type("3");
        var summary = app.Type("5");
        Assert.Contains("正解数: 2   不正解数: 1", summary);
        // There is one verdict line per question, in order: right, wrong, right.
        Assert.Equal(["判定: 〇", "判定: ×", "判定: 〇"], summary.Split('\n').Where(l => l.StartsWith("判定")));

        Assert.Contains("==== EraPartSelectionPage", app.Type("1"));
        // Query joins each row's columns with '|'. The second field follows the typed choices 1,
        // 1, 3, and the third follows the verdicts 1, 0, 1.
        Assert.Equal(["1|1|1|縄文時代|縄文01_社会|1", "2|1|0|縄文時代|縄文01_社会|1", "3|3|1|縄文時代|縄文01_社会|2"],
            AppRun.Query(app.AppDataDb, "SELECT * FROM クイズ_解答履歴"));
    }

    [Fact]
    public void APartOfMoreThanTenQuestions_IsPlayedThrough_AndItsFirstTenAnswersAreRecorded()
    {
        using var app = new AppRun();
        // The database is put in the app-data folder before the start, so the program starts with
        // the extra questions already in place.
        Directory.CreateDirectory(Path.GetDirectoryName(app.AppDataDb)!);
        File.Copy(app.WorkingDb, app.AppDataDb);
        using (var connection = new SqliteConnection($"Data Source={app.AppDataDb};Pooling=False"))
        {
            connection.Open();
            var copy = "INSERT INTO クイズ_問題 (時代, 部分, 問題, 選択肢1, 選択肢2, 選択肢3, 選択肢4, 答え, 難易度, 解説) " +
                "SELECT 時代, 部分, 問題, 選択肢1, 選択肢2, 選択肢3, 選択肢4, 答え, 難易度, 解説 FROM クイズ_問題 WHERE 部分 = @part;";
            // The statement runs twice in one command. The first run copies the part's 3 questions
            // (3 → 6), and the second copies all 6 (6 → 12). That gives the 12 the page shows.
            using var command = new SqliteCommand(copy + copy, connection);
            command.Parameters.AddWithValue("@part", "縄文01_社会");
            command.ExecuteNonQuery();
        }
        app.Start();
        app.Type("1");
        app.Type("1");
        Assert.Contains("問題 1 / 12", app.Type("1"));

        string page = "";
        // Each pass answers 1 and presses 5 to go on, so after the twelfth pass the page is the
        // summary.
        for (int i = 0; i < 12; i++)
        {
            app.Type("1");
            page = app.Type("5");
        }
        Assert.Equal(12, page.Split('\n').Count(l => l.StartsWith("判定")));
        app.Type("1");
        // Twelve answers were given, but only ten rows are expected.
        Assert.Equal([10L], AppRun.Query(app.AppDataDb, "SELECT COUNT(*) FROM クイズ_解答履歴"));
    }

    [Fact]
    public void EachPartTheTrialShows_HasItsOwnThreeQuestions()
    {
        // Only the packaged database is read here; the program is not started.
        var db = AppRun.Setting("PackagedDb");
        Assert.Equal(
            ["縄文時代 縄文01_社会 3", "縄文時代 縄文02_時代背景 3", "縄文時代 縄文03_文化 3",
             "弥生時代 弥生01_時代背景 3", "弥生時代 弥生02_社会 3", "弥生時代 弥生03_文化 3",
             "古墳時代 古墳01_政治 3", "古墳時代 古墳02_社会 3", "古墳時代 古墳03_文化 3"],
            AppRun.Query(db, "SELECT 時代 || ' ' || 部分 || ' ' || COUNT(*) FROM クイズ_問題 GROUP BY 時代, 部分 ORDER BY MIN(ID)"));
        // Any question whose answer lies outside 1–4, or whose difficulty lies outside 1–3, fails
        // the test.
        Assert.Empty(AppRun.Query(db, "SELECT ID FROM クイズ_問題 WHERE 答え NOT BETWEEN 1 AND 4 OR 難易度 NOT BETWEEN 1 AND 3"));
    }

    [Fact]
    public void Sounds_PlayAtTheSetVolume_AndNotAtAllWhenSoundIsOff()
    {
        using var app = new AppRun();
        app.Start();
        app.Type("2");
        app.Type("2 80");
        Assert.True(app.Prints("♪ SE_01_syutsudai.mp3 音量 0.8"));

        // The steps below turn sound off, set the volume to 30, and save. After the save alert is
        // answered, 7 returns to the title. The 1s reach a question and answer it, which would
        // print two more sounds if sound were on.
        app.Type("1");
        app.Type("2 30");
        app.Type("5");
        app.Type("1");
        app.Type("7");
        app.Type("1");
        app.Type("1");
        app.Type("1");
        app.Type("1");
        app.End();
        // Only the 0.8 line is expected: with sound off, neither the question sound nor the answer
        // sound is printed.
        Assert.Single(app.Printed.Split('\n'), l => l.Contains('♪'));
    }
}

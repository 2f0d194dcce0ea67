/*
 * Walks the title screen and the era and part menus by typed numbers, and checks that each exit
 * button ends the program with exit code 0.
 */
namespace pelneza.Tests;

public class TitleAndEraTests
{
    [Fact]
    public void Start_ShowsTheTitle_RecordsTheFonts_AndExitEndsTheProgram()
    {
        using var app = new AppRun();
        var title = app.Start();

        // The title page has an empty Title, hence the two spaces before the window size.
        Assert.Contains("==== MainPage  [600×600] ====", title);
        foreach (var text in new[] { "中学生　社会　歴史", "製作：架空スタジオ 2026/5/18", "ver 1.2（体験版）", "[1] クイズを始める", "[2] 設定", "[3] 終了する" })
            Assert.Contains(text, title);
        Assert.Contains("DejaVu Sans", AppRun.Query(app.AppDataDb, "SELECT フォント名 FROM 利用可能フォント"));

        app.Type("3");
        Assert.Equal(0, app.ExitCode);
    }

    [Fact]
    public void EraChoice_ShowsTheTrialsThreeEras_AndAnEraItsParts()
    {
        using var app = new AppRun();
        app.Start();

        var eras = app.Type("1");
        foreach (var text in new[] { "[1] 縄文時代", "[2] 弥生時代", "[3] 古墳時代", "[4] タイトルに戻る", "[5] 終了する" })
            Assert.Contains(text, eras);
        // There is no sixth control: only the three eras and two buttons.
        Assert.DoesNotContain("[6]", eras);

        var parts = app.Type("1");
        foreach (var text in new[] { "[1] 区分：縄文01_社会", "[2] 区分：縄文02_時代背景", "[3] 区分：縄文03_文化", "[4] 戻る" })
            Assert.Contains(text, parts);

        Assert.Contains("==== EraSelectionPage", app.Type("4"));
        // 0 is the window's back arrow, shown because the era page was pushed over the title.
        Assert.Contains("==== MainPage", app.Type("0"));
        app.Type("1");
        var title = app.Type("4");
        Assert.Contains("==== MainPage", title);
        // Unlike the arrow, the era page's own return button leaves no page to go back to.
        Assert.DoesNotContain("[0] ←", title);
        app.Type("1");
        app.Type("5");
        Assert.Equal(0, app.ExitCode);
    }
}

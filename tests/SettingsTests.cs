/*
 * Checks the settings page through typed lines. On it, 1 toggles sound, 2 and 3 set the volume and
 * text-size sliders, 4 picks a font, 5 saves, 6 resets and 7 returns to the title. The tests read
 * back the single row of the 設定 table. Starting again in the same folder shows what a restart
 * brings back.
 */
namespace pelneza.Tests;

public class SettingsTests
{
    [Fact]
    public void SavedSettings_ComeBackAfterARestart_AndAreApplied()
    {
        using var app = new AppRun();
        app.Start();
        app.Type("2");
        app.Type("2 80");
        // The sample text prints the set font family and size beside it.
        app.Type("3 24");
        Assert.Contains("見本です。　〔フォント DejaVu Sans・大きさ 24〕", app.Type("4 DejaVu Sans"));
        Assert.Contains("【保存】設定をデータベースに保存しました", app.Type("5"));
        // 1 answers the save alert. 7 then returns to the title, whose credit line now carries the
        // saved font and size.
        app.Type("1");
        Assert.Contains("製作：架空スタジオ 2026/5/18　〔フォント DejaVu Sans・大きさ 24〕", app.Type("7"));
        app.End();
        // After the leading 1, the row holds the volume, size and font just set.
        Assert.Equal(["1|80|24|DejaVu Sans"], AppRun.Query(app.AppDataDb, "SELECT * FROM 設定"));

        // A second Start in the same AppRun reuses its folder, so the saved row is read back.
        Assert.Contains("製作：架空スタジオ 2026/5/18　〔フォント DejaVu Sans・大きさ 24〕", app.Start());
        var settings = app.Type("2");
        foreach (var text in new[] { "[1] スイッチ オン", "[2] スライダー 80（0～100）", "[3] スライダー 24（10～40）", "[4] 選択 DejaVu Sans" })
            Assert.Contains(text, settings);
        app.Type("7");
        // The era buttons carry the saved size but no font family.
        Assert.Contains("[1] 縄文時代　〔大きさ 24〕", app.Type("1"));
        app.Type("1");
        app.Type("1");
        Assert.True(app.Prints("♪ SE_01_syutsudai.mp3 音量 0.8"));
    }

    [Fact]
    public void Reset_PutsBackTheDefaults_AndSavesThemOverTheSavedRow()
    {
        using var app = new AppRun();
        app.Start();
        app.Type("2");
        // Sound is switched off, then the other three settings are changed and saved.
        app.Type("1");
        app.Type("2 80");
        app.Type("3 24");
        app.Type("4 DejaVu Serif");
        app.Type("5");
        app.Type("1");

        Assert.Contains("【設定】デフォルトに戻しました", app.Type("6"));
        // Answering the reset alert brings up the save alert at once.
        Assert.Contains("【保存】設定をデータベースに保存しました", app.Type("1"));
        var page = app.Type("1");
        // The expected default font is the first recorded family in name order.
        var first = AppRun.Query(app.AppDataDb, "SELECT フォント名 FROM 利用可能フォント ORDER BY フォント名").First();
        foreach (var text in new[] { "[1] スイッチ オン", "[2] スライダー 50（0～100）", "[3] スライダー 18（10～40）", $"[4] 選択 {first}" })
            Assert.Contains(text, page);
        // There is still one row, now holding the defaults.
        Assert.Equal([$"1|50|18|{first}"], AppRun.Query(app.AppDataDb, "SELECT * FROM 設定"));
    }

    [Fact]
    public void LeavingWithAnUnsavedChange_AsksToDiscard_ThenToSave()
    {
        using var app = new AppRun();
        app.Start();
        app.Type("2");
        app.Type("2 80");
        Assert.Contains("【確認】変更が保存されていません。破棄して戻りますか？", app.Type("7"));
        // 2 is the cancel choice. Refusing to discard asks next whether to save, and refusing that
        // too keeps the page with its change.
        Assert.Contains("【確認】保存してタイトルに戻りますか？", app.Type("2"));
        Assert.Contains("==== SettingsPage", app.Type("2"));

        app.Type("7");
        // This time 1 discards the change, so the title returns with no back arrow and nothing
        // saved.
        var title = app.Type("1");
        Assert.Contains("==== MainPage", title);
        Assert.DoesNotContain("[0] ←", title);
        Assert.Empty(AppRun.Query(app.AppDataDb, "SELECT * FROM 設定"));

        app.Type("2");
        app.Type("2 30");
        app.Type("7");
        app.Type("2");
        // Refusing to discard and then accepting the save writes the 30.
        Assert.Contains("【保存】設定をデータベースに保存しました", app.Type("1"));
        Assert.Contains("==== MainPage", app.Type("1"));
        Assert.Equal([30L], AppRun.Query(app.AppDataDb, "SELECT 音量 FROM 設定"));
    }

    [Fact]
    public void TheFontPicker_ListsTheInstalledFamilies()
    {
        using var app = new AppRun();
        app.Start();
        var fonts = AppRun.Query(app.AppDataDb, "SELECT フォント名 FROM 利用可能フォント ORDER BY フォント名");
        Assert.Contains("DejaVu Sans", fonts);
        // Picker items are printed indented with a bullet. Stripping both leaves the names, in the
        // same order as the sorted table.
        var items = app.Type("2").Split('\n').Where(l => l.StartsWith("      ・")).Select(l => l.Trim()[1..]);
        Assert.Equal(fonts.Cast<string>(), items);
    }
}

/*
 * Shows the three sections of one era and opens the quiz for the one picked. The constructor keeps
 * the era index and labels the buttons from that era's row of SectionData.PartNames, each section
 * handler pushes a PartQuizPage with the era index and its own section number 0, 1 or 2, and the
 * back handler pops this page.
 */
using System;

using Microsoft.Maui.Storage;

using Microsoft.Maui.Media;

namespace pelneza.EraQuiz;

public partial class EraPartSelectionPage : ContentPage
{
    /// <summary>
    /// Each page keeps its own era index; the buttons read it when clicked.
    /// </summary>
    public int eraIndex;

    /// <summary>
    /// EraIndex must lie within the first index range of SectionData.PartNames.
    /// </summary>
    public EraPartSelectionPage(int EraIndex)
    {
        InitializeComponent();

        // EraIndexをクラス変数に保存
        eraIndex = EraIndex;

        // UIの初期化（ボタンに区分名をセット）
        Button_0100.Text = "区分：" + SectionData.PartNames[eraIndex, 0];
        Button_0200.Text = "区分：" + SectionData.PartNames[eraIndex, 1];
        Button_0300.Text = "区分：" + SectionData.PartNames[eraIndex, 2];
    }


    // 区分aボタンのイベント
    private async void Section_0100(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new PartQuizPage(eraIndex, 0));
    }

    // 区分bボタンのイベント
    private async void Section_0200(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new PartQuizPage(eraIndex, 1));
    }

    // 区分cボタンのイベント
    private async void Section_0300(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new PartQuizPage(eraIndex, 2));
    }


    // 戻るボタンのイベント
    private async void Button_BACK(object sender, EventArgs e)
    {
        // このページを閉じて時代の選択へ戻る
        await Navigation.PopAsync();
    }
}

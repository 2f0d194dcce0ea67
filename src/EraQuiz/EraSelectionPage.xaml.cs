namespace pelneza.EraQuiz;



public partial class EraSelectionPage : ContentPage
{
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public EraSelectionPage()
	{
		// Must run first: the named buttons such as Section0400 are only assigned inside
		// InitializeComponent, so touching them earlier fails with a null reference.
		InitializeComponent();

		// 非表示の場合
		Section0400.IsVisible = false;
		// Buttons from Section0400 through Section1700 are hidden, so only the first three eras
		// are shown. Their click handlers stay wired, so removing an era's line here is enough to
		// offer it.
		Section0500.IsVisible = false;
		Section0600.IsVisible = false;
		Section0700.IsVisible = false;
		Section0800.IsVisible = false;
		Section0900.IsVisible = false;
		Section1000.IsVisible = false;
		Section1100.IsVisible = false;
		Section1200.IsVisible = false;
		Section1300.IsVisible = false;
		Section1400.IsVisible = false;
		Section1500.IsVisible = false;
		Section1600.IsVisible = false;
		Section1700.IsVisible = false;
	}




	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_0100(object sender, EventArgs e)
	{
		// The index passed on is zero-based and follows the button order: the name's number
		// divided by 100, minus one. For example, Section0100 gives 0 and Section1700 gives 16.
		await Navigation.PushAsync(new EraPartSelectionPage(0)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_0200(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(1)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_0300(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(2)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_0400(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(3)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_0500(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(4)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_0600(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(5)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_0700(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(6)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_0800(object sender, EventArgs e)
	{
		// Section0800 is a Europe topic rather than a Japanese era, but it still takes index 7
		// from its place in the list.
		await Navigation.PushAsync(new EraPartSelectionPage(7)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_0900(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(8)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_1000(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(9)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_1100(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(10)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_1200(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(11)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_1300(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(12)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_1400(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(13)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_1500(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(14)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_1600(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(15)); // 区分の選択へ移動
	}



	/// <summary>
	/// 各時代のボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Section_1700(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new EraPartSelectionPage(16)); // 区分の選択へ移動
	}




	/// <summary>
	/// タイトル画面へ戻るボタンを押したときの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void OnGotoTitle(object? sender, EventArgs e)
	{
		await Navigation.PopToRootAsync(); // タイトル画面へ移動
	}



	/// <summary>
	/// 終了ボタンの処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	async void Button_EXIT(object? sender, EventArgs e)
	{
		// Ends the process at once with exit code 0, without unwinding the navigation stack or
		// calling page lifecycle handlers.
		Environment.Exit(0);
	}

}

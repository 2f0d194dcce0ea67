namespace pelneza
{
    public partial class MainPage : Microsoft.Maui.Controls.ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
            // Windows[0] assumes the window from App.CreateWindow already exists when the page is
            // constructed.
            Microsoft.Maui.Controls.Application.Current.Windows[0].Width = 600;
            Microsoft.Maui.Controls.Application.Current.Windows[0].Height = 600;
            // Loading here, after InitializeComponent, applies the styles before the page is first
            // shown.
            gSetting.LoadSettings();
        }

        // クイズを始めるボタンで呼ばれる
        async void OnCounterClicked(object? sender, EventArgs e)
        {
            await Navigation.PushAsync(new pelneza.EraQuiz.EraSelectionPage());
        }

        async void OnSettingButton(object? sender, EventArgs e)
        {
            await Navigation.PushAsync(new pelneza.EraQuiz.SettingsPage());
        }

        async void Button_EXIT(object? sender, EventArgs e)
        {
            // Ends the process immediately; background sound threads do not keep it alive.
            Environment.Exit(0);
        }
    }
}

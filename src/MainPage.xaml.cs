namespace pelneza
{
    public partial class MainPage : Microsoft.Maui.Controls.ContentPage
    {
        public MainPage()
        {
            // Loading here, before InitializeComponent, puts the saved font into the styles before
            // this page's labels take them.
            gSetting.LoadSettings();
            InitializeComponent();
            // Windows[0] assumes the window from App.CreateWindow already exists when the page is
            // constructed.
            Microsoft.Maui.Controls.Application.Current.Windows[0].Width = 600;
            Microsoft.Maui.Controls.Application.Current.Windows[0].Height = 600;
        }

        // クイズを始めるボタンで呼ばれる
        async void OnStartQuizClicked(object? sender, EventArgs e)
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

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;

namespace pelneza.WinUI
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : MauiWinUIApplication, Microsoft.UI.Xaml.Markup.IXamlMetadataProvider
    {
        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The WinUI host calls this at startup to obtain the MAUI app.
        /// </summary>
        protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp()
        {
            // Built in the shared MauiProgram so every platform uses the same setup.
            return MauiProgram.CreateMauiApp();
        }
    }
}

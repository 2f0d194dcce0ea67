/*
 * Loads the app's XAML resources, then gives each created window an AppShell as its root page.
 */
namespace pelneza;

public partial class App : Microsoft.Maui.Controls.Application
{
    public App()
    {
        InitializeComponent();
    }

    protected override Microsoft.Maui.Controls.Window CreateWindow(Microsoft.Maui.IActivationState? activationState)
    {
        return new Microsoft.Maui.Controls.Window(new AppShell());
    }
}

/*
 * Navigation shell whose layout is loaded from its XAML on construction.
 */
namespace pelneza;

public partial class AppShell : Microsoft.Maui.Controls.Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}

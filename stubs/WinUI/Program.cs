// Stand-in for the entry point that WinUI generates from App.xaml: it creates the app's
// pelneza.WinUI.App and launches it (see MauiWinUIApplication.cs).
namespace pelneza.WinUI
{
    public static class Program
    {
        static void Main() => new App().Launch();
    }
}

namespace Microsoft.UI.Xaml.Markup
{
    // Stand-in for WinUI's interface: the app names it and calls none of its members.
    public interface IXamlMetadataProvider { }
}

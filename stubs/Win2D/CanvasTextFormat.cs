// Stand-in for Win2D's CanvasTextFormat (Microsoft.Graphics.Win2D: Windows only, not served):
// only GetSystemFontFamilies, which lists this machine's installed font families through
// SkiaSharp's font manager.
using SkiaSharp;

namespace Microsoft.Graphics.Canvas.Text
{
    public static class CanvasTextFormat
    {
        public static string[] GetSystemFontFamilies() => SKFontManager.Default.GetFontFamilies();
    }
}

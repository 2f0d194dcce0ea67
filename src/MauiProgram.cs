/*
 * Builds the MAUI app with its fonts and audio manager, waits for the database setup, and keeps
 * the built service provider in a static property for later service lookups.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Data.Sqlite;




using Plugin.Maui.Audio;


namespace pelneza
{
    public static class MauiProgram
    {
        // 音を扱うためのプロパティ（サービスを保持する）
        public static IServiceProvider Services { get; private set; } = null!;
        public static Microsoft.Maui.Hosting.MauiApp CreateMauiApp()
        {
            var builder = Microsoft.Maui.Hosting.MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });

            // これをやらないと音が鳴らない
            builder.Services.AddSingleton<IAudioManager>(Plugin.Maui.Audio.AudioManager.Current);

            var app = builder.Build();

            // DBのファイルをコピーする処理を呼び出す（最初の画面が設定を読む前に済ませる）
            Task.Run(() => DatabaseInitializer.EnsureDatabaseAsync()).Wait();

            // ビルドされたサービスを保持（音の再生などで使う）
            Services = app.Services;
            // Services is assigned only here, after the database wait, so code that reads it
            // earlier gets null; gSound guards its read with ?..
            return app;
            }
    }
}

// Stand-in for the WinUI host (Microsoft.Maui.MauiWinUIApplication and the Windows App SDK): WinUI
// can't run here. Launch does the platform's part and no more: a UI thread with its
// SynchronizationContext and dispatcher, the Essentials that Windows provides (FileSystem,
// Preferences), then the app's window, shown by the text renderer (TextHost.cs).
using System.Reflection;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui
{
    public abstract class MauiWinUIApplication
    {
        protected abstract MauiApp CreateMauiApp();

        // What WinUI's XAML compiler makes from App.xaml, which declares nothing.
        protected void InitializeComponent() { }

        public void Launch()
        {
            var ui = new UIThreadContext();
            SynchronizationContext.SetSynchronizationContext(ui);
            DispatcherProvider.SetCurrent(new UIDispatcherProvider(ui));
            PutIn(typeof(FileSystem), "SetCurrent", new AppFileSystem());
            PutIn(typeof(Preferences), "SetDefault", new MemoryPreferences());

            var mauiApp = CreateMauiApp();
            new TextHost(mauiApp.Services, ui).Run(mauiApp.Services.GetRequiredService<IApplication>());
        }

        static void PutIn(Type essential, string setter, object implementation) =>
            essential.GetMethod(setter, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [implementation]);
    }

    // FileSystem as on Windows: the packaged files lie in the program's folder, the app data in a
    // per-user folder.
    class AppFileSystem : IFileSystem
    {
        public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "pelneza", "Data")).FullName;
        public string CacheDirectory => Path.GetTempPath();
        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    // Preferences, kept in memory.
    class MemoryPreferences : IPreferences
    {
        readonly Dictionary<(string?, string), object?> values = [];
        public bool ContainsKey(string key, string? sharedName = null) => values.ContainsKey((sharedName, key));
        public void Remove(string key, string? sharedName = null) => values.Remove((sharedName, key));
        public void Clear(string? sharedName = null)
        {
            foreach (var k in values.Keys.Where(k => k.Item1 == sharedName).ToList()) values.Remove(k);
        }
        public void Set<T>(string key, T value, string? sharedName = null) => values[(sharedName, key)] = value;
        public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
            values.TryGetValue((sharedName, key), out var v) && v is T t ? t : defaultValue;
    }

    // The UI thread: runs posted work in order and counts the async operations under way
    // (async void handlers), so the host knows when an action has finished.
    class UIThreadContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object?)> queue = new();
        int operations;
        public readonly Thread Thread = Thread.CurrentThread;

        public override void Post(SendOrPostCallback d, object? state)
        {
            lock (queue) { queue.Enqueue((d, state)); Monitor.Pulse(queue); }
        }
        public override void OperationStarted() { lock (queue) operations++; }
        public override void OperationCompleted()
        {
            lock (queue) { operations--; Monitor.Pulse(queue); }
        }
        public override SynchronizationContext CreateCopy() => this;

        // Runs posted work until none is left and no operation is under way, or until paused()
        // says that what is under way waits for the user.
        public void RunUntilSettled(Func<bool> paused)
        {
            while (true)
            {
                (SendOrPostCallback d, object? state) work;
                lock (queue)
                {
                    while (queue.Count == 0)
                    {
                        if (operations == 0 || paused()) return;
                        Monitor.Wait(queue, 100);
                    }
                    work = queue.Dequeue();
                }
                work.d(work.state);
            }
        }
    }

    class UIDispatcherProvider(UIThreadContext ui) : IDispatcherProvider, IDispatcher
    {
        public IDispatcher? GetForCurrentThread() => Thread.CurrentThread == ui.Thread ? this : null;
        public bool IsDispatchRequired => Thread.CurrentThread != ui.Thread;
        public bool Dispatch(Action action)
        {
            ui.Post(_ => action(), null);
            return true;
        }
        public bool DispatchDelayed(TimeSpan delay, Action action) => throw new NotSupportedException();
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
    }
}

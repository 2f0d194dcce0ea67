// Stand-in for the Plugin.Maui.Audio package, which is not served here: only the members that
// the app calls. It is the sound device: it plays nothing, and each Play prints one line with the
// sound's file name and the volume.
namespace Plugin.Maui.Audio
{
    public interface IAudioManager
    {
        IAudioPlayer CreatePlayer(Stream audioStream);
    }

    public interface IAudioPlayer : IDisposable
    {
        double Volume { get; set; }
        bool IsPlaying { get; }
        void Play();
    }

    public class AudioManager : IAudioManager
    {
        public static IAudioManager Current { get; } = new AudioManager();

        public IAudioPlayer CreatePlayer(Stream audioStream) =>
            new AudioPlayer(Path.GetFileName((audioStream as FileStream)?.Name) ?? "(stream)");
    }

    class AudioPlayer(string name) : IAudioPlayer
    {
        public double Volume { get; set; } = 1.0;
        public bool IsPlaying => false;
        public void Play() => Console.WriteLine($"♪ {name} 音量 {Volume}");
        public void Dispose() { }
    }
}

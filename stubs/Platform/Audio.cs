// Stand-in for Plugin.Maui.Audio (not served here): the phone has no speaker, so a player that is
// played prints "SOUND n bytes" with the size of the sound it was given, and its playback has ended.
namespace Plugin.Maui.Audio;

public interface IAudioPlayer : IDisposable
{
    event EventHandler PlaybackEnded;
    void Play();
}

public interface IAudioManager
{
    IAudioPlayer CreatePlayer(Stream audioStream);
}

public class AudioManager : IAudioManager
{
    public static IAudioManager Current { get; } = new AudioManager();

    public IAudioPlayer CreatePlayer(Stream audioStream)
    {
        var sound = new MemoryStream();
        audioStream.CopyTo(sound);
        return new AudioPlayer(sound.Length);
    }

    class AudioPlayer(long bytes) : IAudioPlayer
    {
        public event EventHandler PlaybackEnded;

        public void Play()
        {
            Console.WriteLine($"SOUND {bytes} bytes");
            PlaybackEnded?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
        }
    }
}

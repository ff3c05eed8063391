/*
 * Abstract contract for platform music players: Init sets up the backend, PlayMusic starts a track
 * by path with looping and volume, and the other members control or query that track.
 */
namespace Audio
{
    public abstract class IAudioPlayer
    {
        public abstract bool IsPlayingMusic { get; }

        public abstract void Init();

        public abstract void PlayMusic(string path, bool loop, float volume);

        public abstract void StopMusic();

        public abstract void PauseMusic();

        public abstract void ResumeMusic();

        public abstract void SetMusicVolume(float volume);
    }
}

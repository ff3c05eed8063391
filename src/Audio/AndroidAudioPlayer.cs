/*
 * Plays one music track on Android by driving a single native MediaPlayer through JNI bridge
 * objects. Init must run first to create the player. PlayMusic then resets it, points it at an
 * asset packed in the APK through a file descriptor, prepares it and starts playback. Pause,
 * resume, volume and stop forward to the same instance and do nothing if it was never created.
 */
using UnityEngine;

namespace Audio
{
    public class AndroidAudioPlayer : IAudioPlayer
    {
        /// <summary>
        /// Android's AudioManager constant for the music stream, passed to setAudioStreamType so
        /// playback follows the media volume.
        /// </summary>
        private const int AndroidStreamMusic = 3; //STREAM_MUSIC
        
        private AndroidJavaObject player;

        public override bool IsPlayingMusic 
        {
            get 
            { 
                // The null check comes first so isPlaying is never called before Init has created
                // the player.
                return this.player != null && this.player.Call<bool>("isPlaying"); 
            }
        }
        
        public override void Init()
        {
            // Repeated calls keep the existing player instead of creating a second native
            // instance.
            if (this.player == null)
            {
                this.player = new AndroidJavaObject("android.media.MediaPlayer");
                if (this.player != null)
                {
                    this.player.Call("setAudioStreamType", AndroidStreamMusic);
                }
            }
        }

        public override void PauseMusic()
        {
            if (this.player != null && this.IsPlayingMusic)
            {
                this.player.Call("pause");
            }
        }

        public override void PlayMusic(string path, bool loop, float volume)
        {            
            // reset returns the player to the idle state, so setDataSource is accepted even when a
            // track is already loaded or playing.
            this.player.Call("reset");

            // The asset is opened through the current activity's AssetManager. openFd returns a
            // descriptor with an offset and a length because the asset lies inside the package
            // file.
            using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var activity = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var resources = activity.Call<AndroidJavaObject>("getResources"))
            using (var assets = activity.Call<AndroidJavaObject>("getAssets"))
            using (var fd = assets.Call<AndroidJavaObject>("openFd", path))
            using (var fileDescriptor = fd.Call<AndroidJavaObject>("getFileDescriptor"))
            {
                // The start offset and length limit playback to this asset's bytes within the
                // package file rather than the whole file.
                this.player.Call("setDataSource", fileDescriptor, fd.Call<long>("getStartOffset"), fd.Call<long>("getLength"));
                fd.Call("close");
            }

            this.player.Call("setLooping", loop);
            // prepare runs synchronously and must finish before the volume is set and start is
            // called.
            this.player.Call("prepare");
            this.SetMusicVolume(volume);
            this.player.Call("start");
        }

        public override void ResumeMusic()
        {
            if (this.player != null)
            {
                this.player.Call("start");
            }
        }

        public override void SetMusicVolume(float volume)
        {
            if (this.player != null)
            {
                // The same gain is applied to the left and right channels. MediaPlayer expects
                // values from 0.0 to 1.0.
                this.player.Call("setVolume", volume, volume);
            }
        }

        public override void StopMusic()
        {
            if (this.player != null)
            {
                this.player.Call("stop");
            }
        }
    }
}

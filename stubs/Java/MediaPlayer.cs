/*
 * Stand-in for Android's MediaPlayer: it keeps the player's states and makes no sound.
 */
using System;

namespace Java
{
    public class MediaPlayer
    {
        private enum State { Idle, Prepared, Started, Paused, Stopped }

        private State state = State.Idle;
        private FileDescriptor source;

        public void reset() { this.state = State.Idle; this.source = null; }

        public void setDataSource(FileDescriptor fd, long offset, long length) { this.source = fd; }

        public void prepare()
        {
            if (this.source == null)
            {
                throw new InvalidOperationException("java.lang.IllegalStateException: prepare without a data source");
            }
            this.state = State.Prepared;
        }

        /// <summary>
        /// start, pause and stop accept any state here. Android's MediaPlayer throws
        /// IllegalStateException when called from a state that forbids them.
        /// </summary>
        public void start() { this.state = State.Started; }

        public void pause() { this.state = State.Paused; }

        public void stop() { this.state = State.Stopped; }

        public bool isPlaying() { return this.state == State.Started; }

        public void setLooping(bool looping) { }

        public void setVolume(float left, float right) { }

        public void setAudioStreamType(int streamType) { }
    }
}

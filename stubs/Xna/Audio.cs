/*
 * Stand-in for XNA's audio and media: there is no sound device. Sound instances and the media
 * player keep their State and Volume. A DynamicSoundEffectInstance, while playing, consumes the
 * PCM submitted to it at its real byte rate as game time passes, and raises BufferNeeded when
 * fewer than three buffers are left.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// XNA's SoundState also has Paused, which does not exist here.
    /// </summary>
    public enum SoundState { Playing, Stopped }
    public enum AudioChannels { Mono = 1, Stereo = 2 }

    public class SoundEffect
    {
        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance();
        }
    }

    public class SoundEffectInstance : IDisposable
    {
        internal SoundEffectInstance()
        {
            State = SoundState.Stopped;
            Volume = 1;
        }

        public float Volume { get; set; }
        public bool IsLooped { get; set; }
        public SoundState State { get; private set; }

        /// <summary>
        /// No sound ever ends here, so State stays Playing until Stop is called, even when the
        /// instance is not looped.
        /// </summary>
        public virtual void Play()
        {
            State = SoundState.Playing;
        }

        public void Stop()
        {
            Stop(true);
        }

        /// <summary>
        /// The immediate flag is ignored here, and State becomes Stopped at once either way.
        /// </summary>
        public virtual void Stop(bool immediate)
        {
            State = SoundState.Stopped;
        }

        public void Dispose() { }
    }

    public sealed class DynamicSoundEffectInstance : SoundEffectInstance
    {
        private static readonly List<DynamicSoundEffectInstance> playing = new List<DynamicSoundEffectInstance>();
        private readonly Queue<int> pending = new Queue<int>();
        private readonly int blockAlign;
        private readonly int byteRate;
        private double played;

        public DynamicSoundEffectInstance(int sampleRate, AudioChannels channels)
        {
            blockAlign = 2 * (int)channels;
            byteRate = sampleRate * blockAlign;
        }

        public event EventHandler<EventArgs> BufferNeeded;

        public int GetSampleSizeInBytes(TimeSpan duration)
        {
            return (int)(duration.TotalSeconds * byteRate) / blockAlign * blockAlign;
        }

        /// <summary>
        /// Only count is queued, and the bytes themselves are never read.
        /// </summary>
        public void SubmitBuffer(byte[] buffer, int offset, int count)
        {
            pending.Enqueue(count);
        }

        public override void Play()
        {
            base.Play();
            if (!playing.Contains(this))
                playing.Add(this);
        }

        public override void Stop(bool immediate)
        {
            base.Stop(immediate);
            playing.Remove(this);
            if (immediate)
                pending.Clear();
        }

        /// <summary>Lets game time pass for every playing instance.</summary>
        internal static void Advance(TimeSpan elapsed)
        {
            foreach (DynamicSoundEffectInstance instance in playing.ToArray())
            {
                // At 44100 Hz stereo, byteRate is 176400 bytes a second, so a 17640-byte buffer is
                // consumed after about 0.1 s of game time.
                instance.played += elapsed.TotalSeconds * instance.byteRate;
                while (instance.pending.Count > 0 && instance.played >= instance.pending.Peek())
                    instance.played -= instance.pending.Dequeue();
                // When nothing is queued, the count restarts at zero, so time spent starved is not
                // credited against buffers submitted later.
                if (instance.pending.Count == 0)
                    instance.played = 0;
                if (instance.pending.Count < 3 && instance.BufferNeeded != null)
                    instance.BufferNeeded(instance, EventArgs.Empty);
            }
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    public sealed class Song
    {
    }

    public static class MediaPlayer
    {
        static MediaPlayer()
        {
            State = MediaState.Stopped;
        }

        public static float Volume { get; set; }
        public static bool IsRepeating { get; set; }
        public static MediaState State { get; private set; }

        public static void Play(Song song) { State = MediaState.Playing; }
        public static void Pause() { State = MediaState.Paused; }
        public static void Resume() { State = MediaState.Playing; }
        public static void Stop() { State = MediaState.Stopped; }
    }
}

/*
 * Static audio hub. Initialize creates the lookup tables and default volumes, LoadContent fills
 * them from the content pipeline, and the Play, StartLoop and StopLoop methods look sounds up by
 * enum. World music is streamed separately: setWorldTracks decodes two MP3 files into PCM streams
 * and creates a DynamicSoundEffectInstance. Its BufferNeeded handler feeds it 100 ms chunks from
 * whichever track currentInstance selects. setInstance switches that selection and swaps in the
 * ambient loop named by setAmbientTracks. Initialize must run before LoadContent, and
 * setWorldTracks before setInstance or toggleMute, which use worldTrack without a null check.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System.IO;
using NAudio;
using NAudio.Dsp;
using NAudio.Wave;

namespace Fenestro {
    /// <summary>
    /// A static class that manages loading and playing sound effects and music
    /// </summary>
    public static class SoundManager {

        /// Music Selections Enum
        public enum MusicSelection {
            /// <summary>
            /// Only member; LoadContent maps it to the Music/Six song.
            /// </summary>
            Six
        }

        /// SFX Selections Enum
        public enum SFXSelection {
            /// <summary>
            /// Member names double as the strings setAmbientTracks accepts, because setInstance
            /// parses ambient names into this enum by exact name.
            /// </summary>
            painSound,
            jumpSound,
            walkingSound,
            slidingSound,
            keySound,
            unlockSound,
            heartBeatSound,
            buttonSound,
            leverSound,
            breakSound,
            chilloutSound,
            cursorSound,
            stabInSound,
            stabOutSound,
            leavesLoop,
            rainLoop,
            windLoop,
            rumbleSound,
            boomSound,
            crashSound
        }

        /// <summary>
        /// Filled once by LoadContent; Add throws if a key is added twice.
        /// </summary>
        private static Dictionary<MusicSelection, Song> songs;
        private static Dictionary<SFXSelection, SoundEffect> soundEffects;

        // MUSIC PROPERTIES
        private static DynamicSoundEffectInstance worldTrack;
        /// <summary>
        /// Byte offset into the active track stream. Both tracks share it, so switching
        /// currentInstance continues the other track from the same offset.
        /// </summary>
        private static int worldTrackPosition;
        /// <summary>
        /// Size in bytes of every chunk submitted to worldTrack, derived from a 100 ms duration.
        /// </summary>
        private static int count;
        private static byte[] track0Array;
        private static byte[] track1Array;

        private static float worldTrackVolume = 1.0f;
        private static bool loopMusic = true;
        /// <summary>
        /// Stays -1 until setInstance runs; BufferNeeded reads from a track only when this is 0 or
        /// 1.
        /// </summary>
        public static int currentInstance { get; set; }
        private static bool muteMusic = false;

        // SFX PROPERTIES
        private static Dictionary<SoundEffect, SoundEffectInstance> playingLoops;
        /// <summary>
        /// Ambient loop names for track 0 and track 1; setAmbientTracks only stores them, and
        /// setInstance applies them.
        /// </summary>
        private static string ambientTrack0;
        private static string ambientTrack1;
        /// <summary>
        /// Name of the ambient loop started by the last setInstance call, kept so the next call can
        /// stop it.
        /// </summary>
        private static string currentAmbient;
        public static SoundEffectInstance ambientSound;

        /// <summary>
        /// Volume for one-shot effects and for the wind and rain loops; the increase and decrease
        /// methods clamp it to 0..1.
        /// </summary>
        private static float SFXVolume { get; set; }

        /// <summary>
        /// Initializes variables for music and sfx
        /// </summary>
        public static void Initialize() {
            // SFX
            soundEffects = new Dictionary<SFXSelection, SoundEffect>();

            // MUSIC
            songs = new Dictionary<MusicSelection, Song>();
            playingLoops = new Dictionary<SoundEffect, SoundEffectInstance>();

            currentInstance = -1;
            SFXVolume = 0.25f;

            MediaPlayer.Volume = 0.5f;
            // Songs played through MediaPlayer play once and then stop.
            MediaPlayer.IsRepeating = false;
        }

        /// <summary>
        /// Sets the two track for background track transitioning. Starts off on track0
        /// 
        /// Sets audio track according to sample rate and # channels of the decoded MP3 file.
        /// </summary>
        public static void setWorldTracks(string track0, string track1, Boolean loopMusic) {
            // Both decodes write into these same two variables, so the instance is built with the
            // format of the second track.
            int sampleRate0 = -1, channels0 = -1;

            readBufferMP3(WorldControl.game.Content.RootDirectory + "/" + track0, ref track0Stream, ref sampleRate0, ref channels0);
            readBufferMP3(WorldControl.game.Content.RootDirectory + "/" + track1, ref track1Stream, ref sampleRate0, ref channels0);

            // Playback restarts from the beginning of whichever track is selected.
            worldTrackPosition = 0;

            // An earlier instance is stopped before it is replaced.
            if (worldTrack != null)
                worldTrack.Stop();
            worldTrack = new DynamicSoundEffectInstance(sampleRate0, (AudioChannels)channels0);
            // For 16-bit PCM at 44100 Hz stereo, this is 44100 * 0.1 * 2 channels * 2 bytes =
            // 17640 bytes.
            count = worldTrack.GetSampleSizeInBytes(TimeSpan.FromMilliseconds(100));
            sampleBuffer = new byte[count];
            // The instance is not played here; playback starts in setInstance or toggleMute.
            worldTrack.BufferNeeded += new EventHandler<EventArgs>(worldTrack_BufferNeeded);

            SoundManager.loopMusic = loopMusic;
        }

        /// <summary>
        /// Sets the two track for ambient track transitioning.
        /// </summary>
        public static void setAmbientTracks(string ambientTrack0, string ambientTrack1) {
            SoundManager.ambientTrack0 = ambientTrack0;
            SoundManager.ambientTrack1 = ambientTrack1;
        }

        private static byte[] filterTrackArray;
        private static byte[] sampleBuffer;

        static WaveStream track0Stream;
        static WaveStream track1Stream;

        /// <summary>
        /// Runs whenever worldTrack's queue runs low. Reads up to count bytes from the selected
        /// track at the shared position. On reaching the end it either stops playback or wraps to 0
        /// and fills the rest of the buffer from the start.
        /// </summary>
        private static void worldTrack_BufferNeeded(object sender, EventArgs e) {
            int sampleByteCount = 0;
            if (currentInstance == 0) {

                // Clamped to one block before the end, so a position carried over from the longer
                // track still seeks inside the shorter one.
                track0Stream.Position = Math.Min(worldTrackPosition, track0Stream.Length - track0Stream.BlockAlign);
                sampleByteCount = track0Stream.Read(sampleBuffer, 0, sampleBuffer.Length);
                worldTrackPosition = (int) track0Stream.Position;
                if (track0Stream.Position >= track0Stream.Length - 1) {
                    if (!loopMusic) {
                        worldTrack.Stop();
                    } else {
                        track0Stream.Position = 0;
                        // For example, if only 5000 of 17640 bytes were left, the remaining 12640
                        // are read from the start, so the submitted chunk has no gap.
                        sampleByteCount += track0Stream.Read(sampleBuffer, sampleByteCount, Math.Max(0, count - sampleByteCount));
                        worldTrackPosition = (int) track0Stream.Position;
                    }
                }
            } else if (currentInstance == 1) {
                track1Stream.Position = Math.Min(worldTrackPosition, track1Stream.Length - track1Stream.BlockAlign);
                sampleByteCount = track1Stream.Read(sampleBuffer, 0, sampleBuffer.Length);
                worldTrackPosition = (int) track1Stream.Position;
                if (track1Stream.Position >= track1Stream.Length - 1) {
                    if (!loopMusic) {
                        worldTrack.Stop();
                    } else {
                        track1Stream.Position = 0;
                        sampleByteCount += track1Stream.Read(sampleBuffer, sampleByteCount, Math.Max(0, count - sampleByteCount));
                        worldTrackPosition = (int) track1Stream.Position;
                    }
                }
            }

            // Always submits count bytes. When currentInstance is -1, neither branch runs and the
            // buffer is submitted as it stands.
            worldTrack.SubmitBuffer(sampleBuffer, 0, count);
        }

        readonly static int M = 50;
        public static bool lowPassFilter = true;

        /// <summary>
        /// Requires Initialize first; a second call throws ArgumentException because the keys
        /// already exist.
        /// </summary>
        public static void LoadContent(ContentManager content) {
            // SFX
            soundEffects.Add(SFXSelection.painSound, content.Load<SoundEffect>("Sounds/pain"));
            soundEffects.Add(SFXSelection.jumpSound, content.Load<SoundEffect>("Sounds/jump"));
            soundEffects.Add(SFXSelection.walkingSound, content.Load<SoundEffect>("Sounds/walking"));
            soundEffects.Add(SFXSelection.slidingSound, content.Load<SoundEffect>("Sounds/sliding"));
            soundEffects.Add(SFXSelection.heartBeatSound, content.Load<SoundEffect>("Sounds/heartbeat"));
            soundEffects.Add(SFXSelection.keySound, content.Load<SoundEffect>("Sounds/key"));
            soundEffects.Add(SFXSelection.unlockSound, content.Load<SoundEffect>("Sounds/unlock"));
            soundEffects.Add(SFXSelection.buttonSound, content.Load<SoundEffect>("Sounds/button"));
            soundEffects.Add(SFXSelection.leverSound, content.Load<SoundEffect>("Sounds/lever"));
            soundEffects.Add(SFXSelection.breakSound, content.Load<SoundEffect>("Sounds/break"));
            soundEffects.Add(SFXSelection.rumbleSound, content.Load<SoundEffect>("Sounds/rumble"));
            soundEffects.Add(SFXSelection.boomSound, content.Load<SoundEffect>("Sounds/boom"));
            soundEffects.Add(SFXSelection.crashSound, content.Load<SoundEffect>("Sounds/crash"));
            soundEffects.Add(SFXSelection.chilloutSound, content.Load<SoundEffect>("Sounds/chillout"));
            soundEffects.Add(SFXSelection.cursorSound, content.Load<SoundEffect>("Sounds/cursor"));
            soundEffects.Add(SFXSelection.stabInSound, content.Load<SoundEffect>("Sounds/stabin"));
            soundEffects.Add(SFXSelection.stabOutSound, content.Load<SoundEffect>("Sounds/stabout"));
            soundEffects.Add(SFXSelection.leavesLoop, content.Load<SoundEffect>("Sounds/leaves"));
            soundEffects.Add(SFXSelection.rainLoop, content.Load<SoundEffect>("Sounds/rain"));
            soundEffects.Add(SFXSelection.windLoop, content.Load<SoundEffect>("Sounds/wind"));

            // MUSIC
            songs.Add(MusicSelection.Six, content.Load<Song>("Music/Six"));
        }

        /// <summary>
        /// Changes audio track between track0 and track1. Takes 0 for track0, 1 for track1.
        /// </summary>
        public static void setInstance(int instance) {
            // Stops the streamed instance if it is playing, so it can be restarted below on the
            // new track.
            if (worldTrack.State == SoundState.Playing) {
                worldTrack.Stop(false);
            }
            // The next BufferNeeded call reads from the new track at the same worldTrackPosition.
            currentInstance = instance;

            // While muted the selection still changes, so unmuting resumes on the new track.
            if (!muteMusic)
                worldTrack.Play();

            if (currentAmbient != null && currentAmbient != "") {
                SFXSelection stopSelection;
                try {
                    // Enum.Parse matches member names case-sensitively by default. A name that
                    // matches nothing throws ArgumentException, which is ignored, so nothing is
                    // stopped.
                    stopSelection = (SFXSelection) System.Enum.Parse(typeof(SFXSelection), currentAmbient);
                    StopLoop(stopSelection);
                } catch (ArgumentException) {
                }
            }

            // Any instance value other than 0 selects ambientTrack1.
            currentAmbient = instance == 0 ? ambientTrack0 : ambientTrack1;


            if (currentAmbient != null && currentAmbient != "") {
                SFXSelection selection;
                try {
                    selection = (SFXSelection) System.Enum.Parse(typeof(SFXSelection), currentAmbient);
                    // A null, empty or unknown name leaves no ambient loop playing.
                    ambientSound = StartLoop(selection);
                } catch (ArgumentException) {
                }
            }
        }

        /// <summary>
        /// Flips the mute flag and starts or stops worldTrack to match; requires worldTrack from
        /// setWorldTracks.
        /// </summary>
        public static void toggleMute() {
            muteMusic = !muteMusic;
            if (!muteMusic)
                worldTrack.Play();
            else
                worldTrack.Stop();
        }


        /// <summary>
        /// Plays a music track.
        /// </summary>
        public static void Play(MusicSelection selection) {
            Song song;
            if (songs.TryGetValue(selection, out song)) {
                MediaPlayer.Play(song);
            } else {
                Console.WriteLine("Could not find song: " + selection.ToString());
            }
        }

        /// <summary>
        /// Plays a sound effect.
        /// </summary>
        /// <returns>The SoundEffectInstance that was created to play the sound, or null if sound not played.</returns>
        public static SoundEffectInstance Play(SFXSelection selection) {
            SoundEffect soundEffect;
            if (soundEffects.TryGetValue(selection, out soundEffect)) {
                // Each call creates a new instance, so overlapping calls play the same effect over
                // itself.
                SoundEffectInstance instance = soundEffect.CreateInstance();
                instance.Volume = SFXVolume;
                instance.Play();
                return instance;
            } else {
                Console.WriteLine("Could not find sound effect: " + selection.ToString());
                // Returns null only when LoadContent has not registered the selection.
                return null;

            }
        }

        /// <summary>
        /// Start a sound effect looping. Only one instance of this sound effect can be looped at
        /// a given time; if that sound is already being looped, the returned instance is not played.
        /// Returns null if the sound effect is not found.
        /// </summary>
        /// <param name="selection">The SFXSelection for the sound effect.</param>
        public static SoundEffectInstance StartLoop(SFXSelection selection) {
            SoundEffect soundEffect;
            if (soundEffects.TryGetValue(selection, out soundEffect)) {
                // An instance is created on every call, even when the effect is already looping.
                SoundEffectInstance instance = soundEffect.CreateInstance();

                // If this effect already loops, the new instance is returned unplayed and
                // untracked, and the first instance stays in playingLoops.
                if (!playingLoops.ContainsKey(soundEffect)) {
                    playingLoops.Add(soundEffect, instance);

                    // Only wind and rain get SFXVolume; other loops play at the instance's default
                    // volume.
                    if (selection == SFXSelection.windLoop || selection == SFXSelection.rainLoop)
                        instance.Volume = SFXVolume;
                    instance.IsLooped = true;
                    instance.Play();

                }
                return instance;
            }

            return null;
        }

        /// <summary>
        /// Stops a sound effect that is playing in a loop.
        /// </summary>
        /// <param name="selection">The SFXSelection for the sound effect.</param>
        public static void StopLoop(SFXSelection selection) {
            SoundEffect soundEffect;
            SoundEffectInstance instance;
            if (soundEffects.TryGetValue(selection, out soundEffect)) {
                // Does nothing if the effect is not looping; removing it lets a later StartLoop
                // start it again.
                if (playingLoops.TryGetValue(soundEffect, out instance)) {
                    instance.Stop();
                    playingLoops.Remove(soundEffect);
                }
            }
        }

        /// <summary>
        /// Pauses playing music, or resumes paused music.
        /// </summary>
        public static void Pause() {
            // Toggles between paused and playing; other states are left unchanged.
            if (MediaPlayer.State == MediaState.Playing) {
                MediaPlayer.Pause();
            } else if (MediaPlayer.State == MediaState.Paused) {
                MediaPlayer.Resume();
            }
        }

        /// <summary>
        /// Stops any playing music.
        /// </summary>
        public static void Stop() {
            // Paused music is left as is, because only the Playing state is checked.
            if (MediaPlayer.State == MediaState.Playing) {
                MediaPlayer.Stop();
            }
        }

        public static void IncreaseSFXVolume(float increment) {
            // For example, 0.25 + 0.1 gives 0.35, while 0.95 + 0.1 is clamped to 1.
            SFXVolume = MathHelper.Clamp(SFXVolume + increment, 0f, 1f);
        }

        public static void DecreaseSFXVolume(float decrement) {
            SFXVolume = MathHelper.Clamp(SFXVolume - decrement, 0f, 1f);
        }

        public static void SetMusicVolume(float volume) {
            if (worldTrack == null)
                return;
            // Both factors are clamped to 0..1 and multiplied. With worldTrackVolume at 1.0, a
            // volume of 0.5 gives 0.5 and 1.5 gives 1.
            worldTrack.Volume = MathHelper.Clamp(volume, 0f, 1f) * MathHelper.Clamp(worldTrackVolume, 0f, 1f);
        }


        public static void Update(GameTime gameTime) {

        }

        public static void Draw(GameTime gameTime) {

        }

        /// <summary>
        /// Reads a RIFF WAVE header field by field in file order and returns channels and sample
        /// rate through the refs. It then reads the data chunk into buffer, expecting the data
        /// chunk to follow the fmt chunk directly.
        /// </summary>
        private static void readBufferWAV(String path, ref byte[] buffer, ref int sampleRate, ref int channels) {
            Stream stream = TitleContainer.OpenStream(path);
            BinaryReader binReader = new BinaryReader(stream);

            int chunkID = binReader.ReadInt32();
            int fileSize = binReader.ReadInt32();
            int riffType = binReader.ReadInt32();
            int fmtID = binReader.ReadInt32();
            int fmtSize = binReader.ReadInt32();
            int fmtCode = binReader.ReadInt16();
            channels = binReader.ReadInt16();
            sampleRate = binReader.ReadInt32();
            int fmtAvgBPS = binReader.ReadInt32();
            int fmtBlockAlign = binReader.ReadInt16();
            int bitDepth = binReader.ReadInt16();

            // An 18-byte fmt chunk carries a size field followed by that many extra bytes, which
            // are skipped.
            if (fmtSize == 18) {
                // Read any extra values
                int fmtExtraSize = binReader.ReadInt16();
                binReader.ReadBytes(fmtExtraSize);
            }

            int dataID = binReader.ReadInt32();
            int dataSize = binReader.ReadInt32();

            buffer = new byte[dataSize];


            // Replaces the array allocated above with the bytes actually read.
            buffer = binReader.ReadBytes(dataSize);
        }

        private static void readBufferMP3(String path, ref WaveStream aligned, ref int sampleRate, ref int channels) {

            // A .wav extension becomes .mp3, so Music/track.wav opens Music/track.mp3; other
            // extensions pass unchanged unless they contain wav.
            path = Path.ChangeExtension(path, Path.GetExtension(path).Replace("wav", "mp3"));

            // Frames are decoded with the NLayer managed decompressor.
            Mp3FileReader mp3 = new Mp3FileReader(path, format => new NLayerMp3.Mp3FrameDecompressor(format));
            WaveStream pcm = WaveFormatConversionStream.CreatePcmStream(mp3);
            // The block-align wrapper aligns reads and seeks to block boundaries, so the
            // BufferNeeded handler can set Position directly. Sample rate and channels come from
            // the PCM format.
            aligned = new BlockAlignReductionStream(pcm);

            sampleRate = pcm.WaveFormat.SampleRate;
            channels = pcm.WaveFormat.Channels;
        }

        /// <summary>
        /// Swaps each adjacent byte pair in place, converting 16-bit samples between byte orders.
        /// With an odd length the last byte stays, so {1,2,3} becomes {2,1,3}.
        /// </summary>
        public static void SwapBytes(byte[] data) {
            for (int i = 0; i + 1 < data.Length; i += 2) {
                byte b1 = data[i];
                data[i] = data[i + 1];
                data[i + 1] = b1;
            }
        }

    }
}

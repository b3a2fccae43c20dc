/*
 * Stand-in for Windows' ACM MP3 codec, which NAudio's Mp3FileReader would otherwise use: it hands
 * each MP3 frame that NAudio reads on to NLayer's managed decoder and gives 16-bit PCM back.
 */
using System;
using NAudio.Wave;
using NLayer;
using MpegLayer = NLayer.MpegLayer;
using MpegVersion = NLayer.MpegVersion;

namespace NLayerMp3
{
    public class Mp3FrameDecompressor : IMp3FrameDecompressor
    {
        private readonly MpegFrameDecoder decoder = new MpegFrameDecoder();
        private readonly float[] samples = new float[1152 * 2];

        public Mp3FrameDecompressor(WaveFormat mp3Format)
        {
            OutputFormat = new WaveFormat(mp3Format.SampleRate, 16, mp3Format.Channels);
        }

        public WaveFormat OutputFormat { get; private set; }

        public int DecompressFrame(Mp3Frame frame, byte[] dest, int destOffset)
        {
            int count = decoder.DecodeFrame(new FrameBits(frame), samples, 0);
            for (int i = 0; i < count; i++)
            {
                // Out-of-range floats are clipped first, so 1.2 and 1.0 both give 32767, and -1.0
                // gives -32767.
                short sample = (short)(Math.Max(-1f, Math.Min(1f, samples[i])) * short.MaxValue);
                dest[destOffset + 2 * i] = (byte)sample;
                dest[destOffset + 2 * i + 1] = (byte)(sample >> 8);
            }
            return count * 2;
        }

        public void Reset()
        {
            decoder.Reset();
        }

        /// <summary>
        /// Has nothing to release, unlike NAudio's ACM decompressor, which frees its conversion
        /// stream.
        /// </summary>
        public void Dispose() { }

        /// <summary>One of NAudio's frames as NLayer reads it: its header fields, then its bits after the header and CRC.</summary>
        private class FrameBits : IMpegFrame
        {
            private readonly Mp3Frame frame;
            private int bit;

            public FrameBits(Mp3Frame frame)
            {
                this.frame = frame;
                Reset();
            }

            public int SampleRate { get { return frame.SampleRate; } }
            public int SampleRateIndex { get { return (frame.RawData[2] >> 2) & 3; } }
            public int FrameLength { get { return frame.FrameLength; } }
            public int BitRate { get { return frame.BitRate; } }
            public int BitRateIndex { get { return frame.BitRateIndex; } }
            public MpegVersion Version { get { return (MpegVersion)Enum.Parse(typeof(MpegVersion), frame.MpegVersion.ToString()); } }
            public MpegLayer Layer { get { return (MpegLayer)(4 - (int)frame.MpegLayer); } }
            public MpegChannelMode ChannelMode { get { return (MpegChannelMode)(int)frame.ChannelMode; } }
            public int ChannelModeExtension { get { return frame.ChannelExtension; } }
            public int SampleCount { get { return frame.SampleCount; } }
            public bool IsCopyrighted { get { return frame.Copyright; } }
            public bool HasCrc { get { return frame.CrcPresent; } }
            /// <summary>
            /// Always false, because no CRC check is made on the frame here.
            /// </summary>
            public bool IsCorrupted { get { return false; } }

            public void Reset()
            {
                bit = (HasCrc ? 6 : 4) * 8;
            }

            public int ReadBits(int bitCount)
            {
                int value = 0;
                for (int i = 0; i < bitCount; i++, bit++)
                {
                    int index = bit >> 3;
                    int b = index < frame.RawData.Length ? (frame.RawData[index] >> (7 - (bit & 7))) & 1 : 0;
                    value = (value << 1) | b;
                }
                return value;
            }
        }
    }
}

// Stand-in for NSpeex (the C# Speex port): same classes and calls, but the frames are carried as G.711 mu-law
// (1 byte per 16-bit sample) instead of Speex bit-streams. Encoder and decoder round-trip each other.
using System;
using System.Collections.Generic;

namespace NSpeex
{
    public enum BandMode { Narrow, Wide, UltraWide }

    static class MuLaw
    {
        const int Bias = 0x84, Clip = 32635;

        public static byte Encode(short pcm)
        {
            int s = pcm;
            int sign = (s >> 8) & 0x80;
            if (sign != 0) s = -s;
            if (s > Clip) s = Clip;
            s += Bias;
            int exponent = 7;
            for (int mask = 0x4000; (s & mask) == 0 && exponent > 0; mask >>= 1) exponent--;
            int mantissa = (s >> (exponent + 3)) & 0x0F;
            return (byte)~(sign | (exponent << 4) | mantissa);
        }

        public static short Decode(byte b)
        {
            int u = ~b & 0xFF;
            int sign = u & 0x80, exponent = (u >> 4) & 0x07, mantissa = u & 0x0F;
            int s = (((mantissa << 3) + Bias) << exponent) - Bias;
            return (short)(sign != 0 ? -s : s);
        }

        public static int SampleRate(BandMode mode) { return mode == BandMode.Narrow ? 8000 : mode == BandMode.Wide ? 16000 : 32000; }
        // 20 ms frames, as Speex.
        public static int FrameSize(BandMode mode) { return SampleRate(mode) / 50; }
    }

    public class SpeexEncoder
    {
        readonly BandMode mode;
        int quality = 8;

        public SpeexEncoder(BandMode mode) { this.mode = mode; }

        // Kept for callers; the mu-law carrier has one fixed rate.
        public int Quality { get { return quality; } set { quality = Math.Max(0, Math.Min(10, value)); } }
        public int SampleRate { get { return MuLaw.SampleRate(mode); } }
        public int FrameSize { get { return MuLaw.FrameSize(mode); } }

        // Encodes inCount samples (whole frames) into outData at outOffset; returns the bytes written.
        public int Encode(short[] inData, int inOffset, int inCount, byte[] outData, int outOffset, int outCount)
        {
            if (inCount % FrameSize != 0)
                throw new ArgumentException("Input count must be a multiple of the frame size (" + FrameSize + ")");
            int n = Math.Min(inCount, outCount);
            for (int i = 0; i < n; i++)
                outData[outOffset + i] = MuLaw.Encode(inData[inOffset + i]);
            return n;
        }
    }

    public class SpeexDecoder
    {
        readonly BandMode mode;
        readonly bool enhanced;
        short[] lastFrame;
        int lostCount;

        public SpeexDecoder(BandMode mode, bool enhanced = true) { this.mode = mode; this.enhanced = enhanced; }

        public int SampleRate { get { return MuLaw.SampleRate(mode); } }
        public int FrameSize { get { return MuLaw.FrameSize(mode); } }

        // Decodes inCount bytes into outData at outOffset; returns the samples written. A lost frame is
        // concealed by repeating the last frame, fading it out (silence when there is none).
        public int Decode(byte[] inData, int inOffset, int inCount, short[] outData, int outOffset, bool lostFrame)
        {
            int frame = FrameSize;
            if (lostFrame || inData == null)
            {
                int n = Math.Min(frame, outData.Length - outOffset);
                float gain = lastFrame == null ? 0f : (float)Math.Pow(0.5, ++lostCount);
                for (int i = 0; i < n; i++)
                    outData[outOffset + i] = (short)(lastFrame == null ? 0 : lastFrame[i] * gain);
                return n;
            }
            lostCount = 0;
            int count = Math.Min(inCount, outData.Length - outOffset);
            for (int i = 0; i < count; i++)
                outData[outOffset + i] = MuLaw.Decode(inData[inOffset + i]);
            if (count >= frame)
            {
                if (lastFrame == null) lastFrame = new short[frame];
                Array.Copy(outData, outOffset + count - frame, lastFrame, 0, frame);
            }
            return count;
        }
    }

    // Packets are put in arrival order (each stamped with the next sequence) and taken out one per Get;
    // when none is waiting, Get conceals the gap through the decoder. Put and Get may run on different threads.
    public class SpeexJitterBuffer
    {
        readonly SpeexDecoder decoder;
        readonly Queue<byte[]> packets = new Queue<byte[]>();
        const int MaxPackets = 50;

        public SpeexJitterBuffer(SpeexDecoder decoder)
        {
            if (decoder == null) throw new ArgumentNullException("decoder");
            this.decoder = decoder;
        }

        public void Put(byte[] frameData)
        {
            if (frameData == null) throw new ArgumentNullException("frameData");
            lock (packets)
            {
                if (packets.Count >= MaxPackets) packets.Dequeue();   // too late: drop the oldest
                packets.Enqueue(frameData);
            }
        }

        public void Get(short[] decodedFrame)
        {
            byte[] p = null;
            lock (packets) { if (packets.Count > 0) p = packets.Dequeue(); }
            if (p == null) decoder.Decode(null, 0, 0, decodedFrame, 0, true);
            else decoder.Decode(p, 0, p.Length, decodedFrame, 0, false);
        }
    }
}

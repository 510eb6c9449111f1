// Stand-in for Unity audio (AudioSource, AudioClip, AudioListener): nothing is heard; playback state follows Time.
using System;

namespace UnityEngine
{
    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    public sealed class AudioClip : Object
    {
        float[] m_Data;
        int m_Samples, m_Channels = 1, m_Frequency = 44100;
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        public int samples { get { return m_Samples; } }
        public int channels { get { return m_Channels; } }
        public int frequency { get { return m_Frequency; } }
        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
        /// <summary>
        /// loadState and isReadyToPlay are fixed as loaded and ready with no loading step, where
        /// Unity reports actual load progress.
        /// </summary>
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
        public bool preloadAudioData { get { return true; } }
        public bool isReadyToPlay { get { return true; } }
        public bool LoadAudioData() { return true; }
        public bool UnloadAudioData() { return true; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) { return Create(name, lengthSamples, channels, frequency, stream, null, null); }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback) { return Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null); }
        /// <summary>
        /// The position callback is never used, and the reader callback runs once here over the
        /// whole buffer even for streamed clips, unlike Unity, which calls them during playback.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            AudioClip c = new AudioClip();
            c.name = name ?? ""; c.m_Samples = Math.Max(0, lengthSamples); c.m_Channels = Math.Max(1, channels); c.m_Frequency = Math.Max(1, frequency);
            c.m_Data = new float[(long)c.m_Samples * c.m_Channels];
            if (pcmreadercallback != null && c.m_Data.Length > 0) pcmreadercallback(c.m_Data);
            return c;
        }

        // For downloads (WWW/UnityWebRequest): a WAV gives its real format and samples; other formats get a length estimated from the byte count (128 kbit/s).
        internal static AudioClip FromBytes(string name, byte[] data)
        {
            AudioClip c = new AudioClip(); c.name = name ?? "";
            if (data != null && data.Length >= 44 && data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F' && data[8] == 'W' && data[9] == 'A')
            {
                int pos = 12, ch = 1, freq = 44100, bits = 16;
                while (pos + 8 <= data.Length)
                {
                    string id = System.Text.Encoding.ASCII.GetString(data, pos, 4);
                    int len = BitConverter.ToInt32(data, pos + 4);
                    if (id == "fmt ") { ch = BitConverter.ToInt16(data, pos + 10); freq = BitConverter.ToInt32(data, pos + 12); bits = BitConverter.ToInt16(data, pos + 22); }
                    else if (id == "data")
                    {
                        int bps = Math.Max(1, bits / 8), avail = Math.Min(len, data.Length - pos - 8);
                        c.m_Channels = Math.Max(1, ch); c.m_Frequency = Math.Max(1, freq);
                        int n = avail / bps;
                        c.m_Data = new float[n];
                        for (int i = 0; i < n; i++)
                        {
                            int o = pos + 8 + i * bps;
                            c.m_Data[i] = bps == 1 ? (data[o] - 128) / 128f : bps == 2 ? BitConverter.ToInt16(data, o) / 32768f : bps == 4 && bits == 32 ? BitConverter.ToInt32(data, o) / 2147483648f : 0f;
                        }
                        c.m_Samples = n / c.m_Channels;
                        return c;
                    }
                    pos += 8 + len + (len & 1);
                }
            }
            c.m_Channels = 2; c.m_Frequency = 44100;
            c.m_Samples = data == null ? 0 : (int)(data.Length / 16000.0 * 44100);
            c.m_Data = new float[0];
            return c;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (m_Data == null || m_Data.Length == 0) { Array.Clear(data, 0, data.Length); return m_Samples > 0; }
            int start = offsetSamples * m_Channels;
            for (int i = 0; i < data.Length; i++) data[i] = m_Data[(start + i) % m_Data.Length];
            return true;
        }
        public bool SetData(float[] data, int offsetSamples)
        {
            if (m_Data == null || m_Data.Length == 0) return false;
            int start = offsetSamples * m_Channels;
            for (int i = 0; i < data.Length; i++) m_Data[(start + i) % m_Data.Length] = data[i];
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        float m_StartTime = -1f, m_PausedAt = -1f, m_OneShotEnd = -1f;
        public float volume = 1f, pitch = 1f, spatialBlend, panStereo, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f, spread, reverbZoneMix = 1f;
        public bool loop, mute, playOnAwake = true, bypassEffects, bypassListenerEffects, bypassReverbZones, ignoreListenerVolume, ignoreListenerPause, spatialize;
        public int priority = 128;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;

        public AudioClip clip { get { return m_Clip; } set { if (m_Clip != value) { m_Clip = value; m_StartTime = -1f; m_PausedAt = -1f; } } }

        float Rate { get { return Mathf.Max(Mathf.Abs(pitch), 1e-4f); } }
        float Now { get { return m_PausedAt >= 0f ? m_PausedAt : Time.time; } }

        public bool isPlaying
        {
            get
            {
                if (m_OneShotEnd > Time.time) return true;
                if (m_StartTime < 0f || m_PausedAt >= 0f || m_Clip == null) return false;
                if (loop) return true;
                return (Time.time - m_StartTime) * Rate < m_Clip.length;
            }
        }

        public float time
        {
            get
            {
                if (m_StartTime < 0f || m_Clip == null) return 0f;
                float t = (Now - m_StartTime) * Rate, len = m_Clip.length;
                if (len <= 0f) return 0f;
                return loop ? t % len : Mathf.Min(t, len);
            }
            set { if (m_StartTime < 0f) { m_StartTime = Time.time; m_PausedAt = Time.time; } m_StartTime = Now - value / Rate; }
        }
        public int timeSamples { get { return m_Clip == null ? 0 : (int)(time * m_Clip.frequency); } set { if (m_Clip != null) time = (float)value / m_Clip.frequency; } }

        public void Play() { m_PausedAt = -1f; m_StartTime = Time.time; }
        /// <summary>
        /// The delay in samples is ignored and playback starts at once; Unity waits that many
        /// samples before starting.
        /// </summary>
        public void Play(ulong delay) { Play(); }
        public void PlayDelayed(float delay) { m_PausedAt = -1f; m_StartTime = Time.time + delay; }
        /// <summary>
        /// Starts now rather than at the given dspTime as Unity does.
        /// </summary>
        public void PlayScheduled(double time) { Play(); }
        public void Stop() { m_StartTime = -1f; m_PausedAt = -1f; m_OneShotEnd = -1f; }
        public void Pause() { if (m_StartTime >= 0f && m_PausedAt < 0f) m_PausedAt = Time.time; }
        public void UnPause() { if (m_PausedAt >= 0f) { m_StartTime += Time.time - m_PausedAt; m_PausedAt = -1f; } }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            m_OneShotEnd = Mathf.Max(m_OneShotEnd, Time.time + clip.length / Rate);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource s = go.AddComponent<AudioSource>();
            s.clip = clip; s.volume = volume; s.spatialBlend = 1f; s.Play();
            Destroy(go, clip.length * Mathf.Max(Time.timeScale, 0.01f));
        }

        /// <summary>
        /// Always fills zeros, where Unity returns the spectrum of the playing sound.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
        /// <summary>
        /// Zeros as well, instead of Unity's current output samples.
        /// </summary>
        public void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }

        void OnEnable() { if (playOnAwake && m_Clip != null) Play(); }
        void OnDisable() { Stop(); }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
        /// <summary>
        /// Listener spectrum and output are zeros too, unlike Unity's mix of all sound heard.
        /// </summary>
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
        public static void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
    }
}

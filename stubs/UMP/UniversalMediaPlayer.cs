// Stand-in for UMP (Universal Media Player): no decoder here. Play() reports the file it would play, reads the
// picture size from an MP4/MOV header when it can, and the player becomes ready on the next frame.
using System;
using System.IO;
using UnityEngine;
using UMP;

namespace UMP
{
    public enum PlayerState { Empty, Opening, Buffering, ImageReady, Prepared, Playing, Paused, Stopped, EndReached, EncounteredError }
}

public class UniversalMediaPlayer : MonoBehaviour
{
    [SerializeField] string _path = string.Empty;
    [SerializeField] bool _autoPlay;
    [SerializeField] bool _loop;

    PlayerState _state = PlayerState.Empty;
    Vector2 _videoSize = Vector2.zero;
    bool _openedThisFrame;

    public string Path { get { return _path; } set { _path = value; } }
    public bool AutoPlay { get { return _autoPlay; } set { _autoPlay = value; } }
    public bool Loop { get { return _loop; } set { _loop = value; } }

    // True once the media is opened and its first picture would be available.
    public bool IsReady { get { return _state == PlayerState.Prepared || _state == PlayerState.Playing || _state == PlayerState.Paused; } }
    public bool IsPlaying { get { return _state == PlayerState.Playing; } }
    public Vector2 VideoSize { get { return _videoSize; } }

    void Start()
    {
        if (_autoPlay && !string.IsNullOrEmpty(_path)) Play();
    }

    public void Play()
    {
        if (_state == PlayerState.Paused) { _state = PlayerState.Playing; return; }
        _state = PlayerState.Opening;
        _openedThisFrame = true;
        _videoSize = ReadMp4Size(_path);
        Debug.Log("UniversalMediaPlayer: would play '" + _path + "'" + (_loop ? " (looping)" : "") + ", size " + _videoSize);
    }

    public void Pause() { if (_state == PlayerState.Playing) _state = PlayerState.Paused; }

    public void Stop()
    {
        if (_state != PlayerState.Empty) Debug.Log("UniversalMediaPlayer: stopped '" + _path + "'");
        _state = PlayerState.Stopped;
    }

    void Update()
    {
        if (_state == PlayerState.Opening)
        {
            if (_openedThisFrame) { _openedThisFrame = false; return; }
            _state = PlayerState.Playing;
        }
    }

    void OnDestroy() { _state = PlayerState.Empty; }

    // Width/height of the first video track ('tkhd' box, 16.16 fixed point) of a local MP4/MOV file; zero if unknown.
    static Vector2 ReadMp4Size(string path)
    {
        try
        {
            if (string.IsNullOrEmpty(path)) return Vector2.zero;
            if (path.StartsWith("file://")) path = new Uri(path).LocalPath;
            if (!File.Exists(path)) return Vector2.zero;
            using (var fs = File.OpenRead(path))
                return Boxes(fs, 0, fs.Length);
        }
        catch (Exception) { return Vector2.zero; }
    }

    static Vector2 Boxes(Stream s, long start, long end)
    {
        var r = new BinaryReader(s);
        long pos = start;
        while (pos + 8 <= end)
        {
            s.Position = pos;
            long size = BE32(r); string type = new string(r.ReadChars(4));
            long header = 8;
            if (size == 1) { size = (BE32(r) << 32) | BE32(r); header = 16; }
            else if (size == 0) size = end - pos;
            if (size < header) break;
            if (type == "moov" || type == "trak")
            {
                Vector2 v = Boxes(s, pos + header, pos + size);
                if (v != Vector2.zero) return v;
            }
            else if (type == "tkhd")
            {
                s.Position = pos + header;
                int version = r.ReadByte();
                // version 0: 3 flag bytes + 4*5 + 8 + 2*4 + 36 (matrix) = 76 bytes to width; version 1 adds 12
                s.Position = pos + header + (version == 1 ? 88 : 76);
                float w = BE32(r) / 65536f, h = BE32(r) / 65536f;
                if (w > 0 && h > 0) return new Vector2(w, h);
            }
            pos += size;
        }
        return Vector2.zero;
    }

    static long BE32(BinaryReader r)
    {
        byte[] b = r.ReadBytes(4);
        return ((long)b[0] << 24) | ((long)b[1] << 16) | ((long)b[2] << 8) | b[3];
    }
}

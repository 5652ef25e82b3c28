// Stand-in for RenderHeads.Media.AVProVideo's MediaPlayer and the types it hands out (MediaPath,
// MediaPathType, IMediaControl, IMediaInfo, MediaPlayerEvent, ErrorCode). Playback cannot be had: opening
// reads the duration and picture size from the file's header; the current time advances with Time.deltaTime
// while playing and stops at the duration (FinishedPlaying); extracted frames are blank.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

namespace RenderHeads.Media.AVProVideo
{
    public enum MediaPathType
    {
        AbsolutePathOrURL = 0
    }

    public enum ErrorCode
    {
        None = 0,
        LoadFailed = 100,
        DecodeFailed = 200
    }

    [Serializable]
    public class MediaPath
    {
        [SerializeField] string _path = string.Empty;
        [SerializeField] MediaPathType _pathType = MediaPathType.AbsolutePathOrURL;

        public MediaPath(string path, MediaPathType pathType)
        {
            _path = path;
            _pathType = pathType;
        }

        public string Path => _path;

        public MediaPathType PathType => _pathType;
    }

    public interface IMediaControl
    {
        void SetVolume(float volume);

        void Seek(double time);

        double GetCurrentTime();

        bool IsPlaying();

        bool IsPaused();

        bool IsFinished();
    }

    public interface IMediaInfo
    {
        // Seconds.
        double GetDuration();

        int GetVideoWidth();

        int GetVideoHeight();
    }

    [Serializable]
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType
        {
            MetaDataReady,
            ReadyToPlay,
            Started,
            FirstFrameReady,
            FinishedPlaying,
            Closing,
            Error
        }
    }

    public class MediaPlayer : MonoBehaviour
    {
        public delegate void ProcessExtractedFrame(Texture2D extractedFrame);

        // The playback state behind Control and Info.
        sealed class Playback : IMediaControl, IMediaInfo
        {
            public VideoHeader Header;
            public double Time;
            public bool Playing;
            public bool Finished;
            public float Volume = 1f;

            public void SetVolume(float volume) => Volume = volume;

            public void Seek(double time)
            {
                if (Header == null) return;
                Time = Math.Max(0, Math.Min(time, Header.Duration));
                Finished = false;
            }

            public double GetCurrentTime() => Time;

            public bool IsPlaying() => Playing;

            public bool IsPaused() => Header != null && !Playing && !Finished;

            public bool IsFinished() => Finished;

            public double GetDuration() => Header?.Duration ?? 0;

            public int GetVideoWidth() => Header?.Width ?? 0;

            public int GetVideoHeight() => Header?.Height ?? 0;
        }

        [SerializeField] MediaPath _mediaPath = new MediaPath(string.Empty, MediaPathType.AbsolutePathOrURL);
        [SerializeField] MediaPlayerEvent _events = new MediaPlayerEvent();

        readonly Playback m_Playback = new Playback();
        readonly List<(MediaPlayerEvent.EventType type, ErrorCode code)> m_Pending = new List<(MediaPlayerEvent.EventType, ErrorCode)>();

        public IMediaControl Control => m_Playback;

        public IMediaInfo Info => m_Playback;

        public MediaPath MediaPath => _mediaPath;

        public MediaPlayerEvent Events => _events ??= new MediaPlayerEvent();

        public bool OpenMedia(MediaPath path, bool autoPlay = true)
        {
            CloseMedia();
            _mediaPath = path;
            if (path == null || string.IsNullOrEmpty(path.Path))
                return false;

            var header = VideoHeader.Read(path.Path, out var error);
            if (header == null)
            {
                Debug.LogError("[AVProVideo] " + error);
                m_Pending.Add((MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed));
                return true;
            }
            m_Playback.Header = header;
            m_Pending.Add((MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None));
            m_Pending.Add((MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None));
            m_Pending.Add((MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None));
            if (autoPlay)
                Play();
            return true;
        }

        public void CloseMedia()
        {
            bool hadMedia = m_Playback.Header != null;
            m_Pending.Clear();
            m_Playback.Header = null;
            m_Playback.Time = 0;
            m_Playback.Playing = false;
            m_Playback.Finished = false;
            if (hadMedia)
                Events.Invoke(this, MediaPlayerEvent.EventType.Closing, ErrorCode.None);
        }

        public void Play()
        {
            if (m_Playback.Header == null || m_Playback.Playing) return;
            if (m_Playback.Finished || m_Playback.Time >= m_Playback.Header.Duration)
            {
                m_Playback.Time = 0;
                m_Playback.Finished = false;
            }
            m_Playback.Playing = true;
            m_Pending.Add((MediaPlayerEvent.EventType.Started, ErrorCode.None));
        }

        public void Pause()
        {
            m_Playback.Playing = false;
        }

        public void Stop()
        {
            m_Playback.Playing = false;
        }

        // Hands a blank frame of the video's size to the callback on a later frame (null when nothing is open).
        public void ExtractFrameAsync(Texture2D target, ProcessExtractedFrame callback, double timeSeconds = -1.0,
            bool accurateSeek = true, int timeoutMs = 1000, int timeThresholdMs = 100)
        {
            Texture2D frame = null;
            var header = m_Playback.Header;
            if (header != null)
            {
                if (timeSeconds >= 0)
                    m_Playback.Seek(timeSeconds);
                frame = target;
                if (frame == null)
                    frame = new Texture2D(header.Width, header.Height, TextureFormat.RGBA32, false);
                else if (frame.width != header.Width || frame.height != header.Height)
                    frame.Reinitialize(header.Width, header.Height);
            }
            if (EngineLoop.Context != null)
                EngineLoop.Context.Post(_ => callback?.Invoke(frame), null);
            else
                callback?.Invoke(frame);
        }

        void Update()
        {
            if (m_Playback.Playing && m_Playback.Header != null)
            {
                m_Playback.Time += UnityEngine.Time.deltaTime;
                // This stub has no Loop setting, so playback always stops at the duration. AVPro's
                // MediaPlayer can instead be set to loop.
                if (m_Playback.Time >= m_Playback.Header.Duration)
                {
                    m_Playback.Time = m_Playback.Header.Duration;
                    m_Playback.Playing = false;
                    m_Playback.Finished = true;
                    m_Pending.Add((MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None));
                }
            }
            if (m_Pending.Count == 0) return;
            var pending = m_Pending.ToArray();
            m_Pending.Clear();
            foreach (var (type, code) in pending)
                Events.Invoke(this, type, code);
        }
    }
}

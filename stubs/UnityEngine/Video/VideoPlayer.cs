// Stand-in for UnityEngine.Video.VideoPlayer and its enums. Nothing is decoded: Prepare reads the duration,
// frame rate and picture size from the file's header (VideoHeader) and raises prepareCompleted on a later
// frame, or errorReceived when the file is missing or unreadable. Playing advances time by Time.deltaTime;
// with sendFrameReadyEvents each new frame raises frameReady with a blank RenderTexture of the video's size;
// the end raises loopPointReached.
namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4
    }

    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2,
        APIOnly = 3
    }

    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        string m_Url;
        VideoHeader m_Header;
        string m_Error;
        bool m_Preparing;
        int m_PrepareFrame;
        bool m_PlayWhenPrepared;
        bool m_Ticking;
        bool m_FrameSent;
        double m_Time;

        public event EventHandler prepareCompleted;

        public event ErrorEventHandler errorReceived;

        public event FrameReadyEventHandler frameReady;

        public event EventHandler loopPointReached;

        /// <summary>
        /// Nothing in this stub reads this flag, so a player never starts by itself; in Unity a
        /// player with playOnAwake set starts playing when its component awakes.
        /// </summary>
        public bool playOnAwake { get; set; } = true;

        /// <summary>
        /// This stub ignores the mode and draws nowhere, since texture is only a blank
        /// RenderTexture; Unity renders frames to a camera plane, a render texture or a material as
        /// this mode selects.
        /// </summary>
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;

        public bool sendFrameReadyEvents { get; set; }

        /// <summary>
        /// This stub produces no sound for any mode; Unity routes the video's audio tracks as this
        /// mode selects.
        /// </summary>
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.AudioSource;

        public VideoSource source { get; set; } = VideoSource.VideoClip;

        public string url
        {
            get => m_Url;
            set
            {
                if (m_Url == value) return;
                Stop();
                m_Url = value;
                m_Header = null;
                source = VideoSource.Url;
            }
        }

        public bool isPrepared { get; private set; }

        public bool isPlaying { get; private set; }

        public Texture texture { get; private set; }

        public ulong frameCount => m_Header?.FrameCount ?? 0;

        public float frameRate => m_Header?.FrameRate ?? 0f;

        public double length => m_Header == null || m_Header.FrameRate <= 0 ? 0 : m_Header.FrameCount / (double)m_Header.FrameRate;

        public double time
        {
            get => m_Time;
            set
            {
                m_Time = System.Math.Max(0, length > 0 ? System.Math.Min(value, length) : value);
                m_FrameSent = false;
            }
        }

        public long frame
        {
            get => isPrepared ? (long)System.Math.Floor(m_Time * frameRate + 1e-6) : -1;
            set => time = frameRate > 0 ? value / (double)frameRate : 0;
        }

        public void Prepare()
        {
            if (isPrepared || m_Preparing) return;
            m_Preparing = true;
            m_PrepareFrame = Time.frameCount;
            m_Header = VideoHeader.Read(m_Url, out m_Error);
            StartTicking();
        }

        public void Play()
        {
            if (!isPrepared)
            {
                m_PlayWhenPrepared = true;
                Prepare();
                return;
            }
            isPlaying = true;
            m_FrameSent = false;
            StartTicking();
        }

        public void Pause()
        {
            isPlaying = false;
            m_PlayWhenPrepared = false;
        }

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
            m_Preparing = false;
            m_PlayWhenPrepared = false;
            m_Time = 0;
            texture = null;
        }

        void StartTicking()
        {
            if (m_Ticking) return;
            m_Ticking = true;
            EngineLoop.AddPhaseAction(EngineLoop.Phase.PreUpdate, Tick);
        }

        bool Tick()
        {
            if (this == null || (!m_Preparing && !isPlaying))
            {
                m_Ticking = false;
                return false;
            }

            if (m_Preparing)
            {
                if (Time.frameCount <= m_PrepareFrame) return true;
                m_Preparing = false;
                if (m_Header == null)
                {
                    m_PlayWhenPrepared = false;
                    errorReceived?.Invoke(this, m_Error);
                    return Continue();
                }
                isPrepared = true;
                texture = new RenderTexture(m_Header.Width, m_Header.Height, 0);
                prepareCompleted?.Invoke(this);
                if (m_PlayWhenPrepared && isPrepared)
                {
                    m_PlayWhenPrepared = false;
                    Play();
                }
                return Continue();
            }

            if (m_FrameSent)
            {
                long before = frame;
                m_Time += Time.deltaTime;
                if (m_Time >= length)
                {
                    m_Time = length;
                    isPlaying = false;
                    loopPointReached?.Invoke(this);
                    return Continue();
                }
                if (frame == before) return true;
            }
            m_FrameSent = true;
            if (sendFrameReadyEvents)
                frameReady?.Invoke(this, frame);
            return Continue();
        }

        bool Continue()
        {
            if (this != null && (m_Preparing || isPlaying)) return true;
            m_Ticking = false;
            return false;
        }
    }
}

// Stand-in for the engine's audio (AudioSource, AudioClip): nothing is heard; a source plays for its clip's length.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] float m_Length;

        public float length { get { return m_Length; } set { m_Length = value; } }
    }

    public class AudioSource : Behaviour
    {
        bool m_Playing;
        float m_EndTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float time { get; set; }
        public float spatialBlend { get; set; }

        // Playback runs on unscaled time; a looping source plays until stopped.
        public bool isPlaying => m_Playing && (loop || Time.unscaledTime < m_EndTime);

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            if (clip == null)
                return;
            m_Playing = true;
            m_EndTime = Time.unscaledTime + delay + (clip.length - time) / System.Math.Abs(pitch);
        }

        public void Stop()
        {
            m_Playing = false;
            time = 0f;
        }
    }
}

// Stand-in for Unity's engine (UnityEngine): AudioSource and AudioClip (no sound: play state kept on the engine clock).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        // Seconds; a blank clip from an asset bundle is 0 long.
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        private bool _playing;
        private double _startTime;

        public AudioClip clip;
        public float volume = 1f;
        public bool mute;
        public bool loop;
        public bool playOnAwake = true;

        // Playing from Play until Stop/Pause, or until the clip has run its length (sound ignores timeScale).
        public bool isPlaying => _playing && clip != null && (loop || Time.unscaledTimeAsDouble < _startTime + clip.length);

        public void Play() => Play(0);

        // Unity counts the delay in samples at 44.1 kHz.
        public void Play(ulong delay)
        {
            _playing = true;
            _startTime = Time.unscaledTimeAsDouble + delay / 44100.0;
        }

        public void Stop() => _playing = false;

        public void Pause() => _playing = false;
    }
}

// Stand-in for Unity's engine (UnityEngine): VideoPlayer (no decoding: a reachable url plays for a set length on the engine clock).
using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url
    }

    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
        Direct
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event ErrorEventHandler errorReceived;

        private Task<string> _check;
        private bool _playing;
        private double _startTime;
        private AudioSource _targetAudioSource;

        public string url;
        public VideoSource source = VideoSource.VideoClip;
        public VideoAudioOutputMode audioOutputMode = VideoAudioOutputMode.Direct;
        public bool playOnAwake = true;

        // Nothing decodes the file, so a video is taken to be this long.
        public float frameRate = 30f;
        public ulong frameCount = 300;

        public Texture texture { get; private set; }
        public bool isPrepared { get; private set; }

        public bool isPlaying => _playing && time < frameCount / frameRate;

        public double time => _playing ? Time.unscaledTimeAsDouble - _startTime : 0;

        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => _targetAudioSource = source;

        // The url is asked for (HEAD): an empty url, a failed connection or an answer other than 2xx raises
        // errorReceived; the outcome comes on the player loop before the next frame.
        public void Prepare()
        {
            isPrepared = false;
            Task<string> check = _check = string.IsNullOrEmpty(url) ? Task.FromResult("No url to play") : Check(url);
            Engine.Await(check, () =>
            {
                if (check != _check)
                    return;
                _check = null;
                if (check.Result != null)
                {
                    Fail(check.Result);
                    return;
                }
                isPrepared = true;
                texture = new Texture();
            });
        }

        private static async Task<string> Check(string address)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Head, address);
                using HttpResponseMessage response = await UnityWebRequest.Client.SendAsync(request).ConfigureAwait(false);
                return response.IsSuccessStatusCode ? null : $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException || e is InvalidOperationException)
            {
                return e.Message;
            }
        }

        private void Fail(string message)
        {
            Debug.LogError("VideoPlayer cannot play " + url + ": " + message);
            errorReceived?.Invoke(this, message);
        }

        // Only a prepared video plays (the game always prepares first).
        public void Play()
        {
            if (!isPrepared)
                return;
            _playing = true;
            _startTime = Time.unscaledTimeAsDouble;
        }

        public void Stop()
        {
            _playing = false;
            isPrepared = false;
            _check = null;
        }
    }
}

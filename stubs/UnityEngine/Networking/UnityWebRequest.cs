// Stand-in for Unity's engine (UnityEngine): UnityWebRequest and WWWForm, doing real HTTP; asset bundles come as lists of asset names.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value));

        internal HttpContent Content() => new FormUrlEncodedContent(_fields);
    }

    // Declared by the game, never used.
    public sealed class Ping
    {
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Requests in this stub give up after 30 seconds and report a network error, unlike
        /// Unity's UnityWebRequest, whose timeout is 0 (no limit) unless its timeout property is
        /// set.
        /// </summary>
        internal static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        // What came back, gathered off the loop and taken in on it.
        private class Answer
        {
            public long code;
            public string error;
            public bool networkError;
            public byte[] body;
            public readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        private readonly string _method;
        private HttpContent _body;
        private Answer _answer;
        private UnityWebRequestAsyncOperation _operation;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            _method = method;
        }

        public string url { get; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }

        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri, "POST") { _body = formData.Content(), downloadHandler = new DownloadHandler() };

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");

        // The answer is taken in on the player loop before the next frame (the engine waits for it).
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            _operation = new UnityWebRequestAsyncOperation();
            Task<Answer> task = downloadHandler is DownloadHandlerAssetBundle bundle && bundle.FromCache()
                ? Task.FromResult<Answer>(null)
                : Exchange();
            Engine.Await(task, () => TakeIn(task.Result));
            return _operation;
        }

        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        public string GetResponseHeader(string name) => _answer != null && _answer.headers.TryGetValue(name, out string value) ? value : null;

        public void Dispose() => _body?.Dispose();

        private async Task<Answer> Exchange()
        {
            var answer = new Answer();
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(_method), url) { Content = _body };
                using HttpResponseMessage response = await Client.SendAsync(message).ConfigureAwait(false);
                answer.code = (long)response.StatusCode;
                foreach (var header in response.Headers)
                    answer.headers[header.Key] = string.Join(", ", header.Value);
                foreach (var header in response.Content.Headers)
                    answer.headers[header.Key] = string.Join(", ", header.Value);
                if (!response.IsSuccessStatusCode)
                    answer.error = $"HTTP/1.1 {answer.code} {response.ReasonPhrase}";
                answer.body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException || e is UriFormatException)
            {
                answer.code = 0;
                answer.networkError = true;
                answer.error = "Cannot connect to destination host: " + e.Message;
            }
            return answer;
        }

        private void TakeIn(Answer answer)
        {
            _answer = answer;
            if (answer != null)
            {
                responseCode = answer.code;
                isNetworkError = answer.networkError;
                error = answer.error;
                if (answer.body != null && downloadHandler != null)
                    error = downloadHandler.Receive(answer.body, answer.error == null) ?? error;
                if (downloadHandler is DownloadHandlerAssetBundle && error == null)
                {
                    Arrive(1);
                    return;
                }
            }
            _operation.Finish();
        }

        // A downloaded bundle arrives over half a second of game time, its progress rising frame by frame.
        private void Arrive(int frame)
        {
            const int frames = 30;
            if (frame == frames)
            {
                _operation.Finish();
                return;
            }
            _operation.SetProgress(frame / (float)frames);
            Engine.Await(Task.CompletedTask, () => Arrive(frame + 1));
        }
    }

    /// <summary>
    /// Unlike Unity's class, this stub has no webRequest property leading back to the request that
    /// made it.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        public string text { get; private set; }

        // Takes the body in; returns an error text if the body is unusable.
        internal virtual string Receive(byte[] data, bool success)
        {
            text = Encoding.UTF8.GetString(data);
            return null;
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        /// <summary>
        /// The crc argument is ignored in this stub, while Unity checks a non-zero crc against the
        /// downloaded bundle and fails the request on a mismatch.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc = 0) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAssetBundle(uri, version) };
    }

    // The server stand-in answers a bundle URL with {"name":"<bundle>","assets":["name1","name2",...]}.
    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        private class Listing
        {
            public string name { get; set; }
            public string[] assets { get; set; }
        }

        private readonly string _url;
        private readonly uint _version;
        private AssetBundle _bundle;

        internal DownloadHandlerAssetBundle(string url, uint version)
        {
            _url = url;
            _version = version;
        }

        // A bundle in the cache is not downloaded again.
        internal bool FromCache()
        {
            string[] assets = Caching.Cached(_url, _version);
            if (assets != null)
                _bundle = new AssetBundle(Caching.NameOf(_url), assets);
            return _bundle != null;
        }

        internal override string Receive(byte[] data, bool success)
        {
            if (!success)
                return null;
            try
            {
                Listing listing = JsonSerializer.Deserialize<Listing>(data);
                string[] assets = listing?.assets ?? throw new JsonException();
                _bundle = new AssetBundle(listing.name ?? Caching.NameOf(_url), assets);
                Caching.Add(_url, _version, assets);
                return null;
            }
            catch (JsonException)
            {
                return $"The data downloaded from {_url} is not an asset bundle";
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?._bundle;
    }
}

// Replacement for BestHTTP: requests over a shared HttpClient, form fields sent url-encoded; the finished
// callback runs on the player loop once the answer is in (StatusCode 0 when no server answered).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Post
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string DataAsText { get; internal set; }
    }

    public class HTTPRequest
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        private readonly OnRequestFinishedDelegate _callback;
        private string _error;
        private HTTPResponse _response;

        public Uri Uri { get; }
        public HTTPMethods MethodType { get; }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            _callback = callback;
        }

        public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

        public HTTPRequest Send()
        {
            Engine.Await(Exchange(), () =>
            {
                if (_error != null)
                    Debug.LogWarning($"HTTP {MethodType} {Uri} failed: {_error}");
                _callback?.Invoke(this, _response);
            });
            return this;
        }

        private async Task Exchange()
        {
            try
            {
                HttpResponseMessage answer = MethodType == HTTPMethods.Post
                    ? await Client.PostAsync(Uri, new FormUrlEncodedContent(_fields)).ConfigureAwait(false)
                    : await Client.GetAsync(Uri).ConfigureAwait(false);
                string text = await answer.Content.ReadAsStringAsync().ConfigureAwait(false);
                _response = new HTTPResponse { StatusCode = (int)answer.StatusCode, DataAsText = text };
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                _error = e.Message;
                // When no server answers or the request times out, this stub gives the callback a
                // response with StatusCode 0 and empty text. BestHTTP gives a null response
                // instead and marks the request's State as an error.
                _response = new HTTPResponse { StatusCode = 0, DataAsText = "" };
            }
        }
    }
}

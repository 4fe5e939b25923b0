using System;
using BestHTTP;
using Raldadex;
using UnityEngine;

public enum GalmeRa
{
    Critical
}

// A form request to the game's server. Every request carries the logged-in user's id; when the server answers,
// the caller's callback runs on the player loop.
public class VelleLor
{
    private readonly HTTPRequest _request;
    private readonly OnRequestFinishedDelegate _callback;
    private bool _hasUserId;

    public VelleLor(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
    {
        _request = new HTTPRequest(uri, method, OnRequestFinished);
        _callback = callback;
    }

    public void AddField(string fieldName, string value)
    {
        _hasUserId |= fieldName == "userId";
        _request.AddField(fieldName, value);
    }

    public void SendRequest(GalmeRa requestType)
    {
        if (!_hasUserId && PlayerPrefs.HasKey("ID"))
            _request.AddField("userId", PlayerPrefs.GetString("ID"));

        _request.Send();
    }

    private void OnRequestFinished(HTTPRequest request, HTTPResponse response)
    {
        CreaConnectionHelper.ReportAnswer(response != null && response.StatusCode != 0);

        if (_callback != null)
            _callback(request, response);
    }
}

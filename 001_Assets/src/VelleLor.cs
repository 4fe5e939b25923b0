using System;
using System.Collections.Generic;
using BestHTTP;
using Raldadex;
using UnityEngine;

public enum GalmeRa
{
    Critical
}

// A form request to the game's server. Every request carries the logged-in user's id; the pending ones are
// kept until the server answers, and the caller's callback then runs on the player loop.
public class VelleLor
{
    public static readonly List<RequestHelper> PendingRequests = new List<RequestHelper>();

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

        PendingRequests.Add(new RequestHelper
        {
            RequestType = requestType,
            OperationKey = _request.Uri.AbsolutePath,
            Request = _request,
            Callback = _callback,
            SentTime = DateTime.Now
        });

        _request.Send();
    }

    private void OnRequestFinished(HTTPRequest request, HTTPResponse response)
    {
        PendingRequests.RemoveAll(pending => pending.Request == request);
        CreaConnectionHelper.ReportAnswer(response.StatusCode != 0);

        if (_callback != null)
            _callback(request, response);
    }
}

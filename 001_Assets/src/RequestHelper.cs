/*
 * Holds one HTTP request with its type, operation key, callback and send time.
 */
using System;
using BestHTTP;

public class RequestHelper
{
    public GalmeRa RequestType;
    public string OperationKey;
    public HTTPRequest Request;
    public OnRequestFinishedDelegate Callback;
    public DateTime SentTime;
}

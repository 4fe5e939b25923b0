using System;
using BestHTTP;

public class RequestHelper
{
    public CreaRequestTypes RequestType;
    public string OperationKey;
    public HTTPRequest Request;
    public OnRequestFinishedDelegate Callback;
    public DateTime SentTime;
}

namespace Crestron.SimplSharp.Net.Https
{
    /// <summary>Request method</summary>
    public enum RequestType { Get, Post, Put, Delete, Head, Patch }

    /// <summary>Which of a request's contents is sent</summary>
    public enum ContentSource { ContentNone, ContentBytes, ContentString, ContentStream }

    /// <summary>Where a response's content goes</summary>
    public enum HttpsClientStreamType { MemoryStream, StreamInterface }

    /// <summary>Steps of a streamed request</summary>
    public enum AsyncStreamStateEnum { Ready, BeginRequest, EndRequest, BeginResponse, EndResponse, Complete }

    /// <summary>Result handed to the asynchronous callbacks</summary>
    public enum HTTPS_CALLBACK_ERROR { COMPLETED, INVALID_PARAM, UNKNOWN_ERROR }

    /// <summary>Authentication methods; the values are the transfer client's FTCAuthMethod values</summary>
    [System.Flags]
    public enum AuthMethod : uint
    {
        NONE = 0,
        BASIC = 1,
        DIGEST = 2,
        NEGOTIATE = 4,
        NTLM = 8,
        DIGEST_IE = 16,
        NTLM_WB = 32,
        ANY = ~DIGEST_IE,
        ANYSAFE = ~(BASIC | DIGEST_IE),
    }
}

/*
 * Callbacks for asynchronous HTTPS calls. Each hands over the result as bytes, a string or a
 * response, with an HTTPS_CALLBACK_ERROR; the Ex forms add the caller's object. The two stream
 * callbacks pass the request and a status object.
 */
namespace Crestron.SimplSharp.Net.Https
{
    public delegate void HTTPSClientBytesCallback(byte[] userobj, HTTPS_CALLBACK_ERROR error);
    public delegate void HTTPSClientBytesCallbackEx(byte[] userobj, HTTPS_CALLBACK_ERROR error, object userSpecifiedObject);
    public delegate void HTTPSClientStringCallback(string userobj, HTTPS_CALLBACK_ERROR error);
    public delegate void HTTPSClientStringCallbackEx(string userobj, HTTPS_CALLBACK_ERROR error, object userSpecifiedObject);
    public delegate void HTTPSClientResponseCallback(HttpsClientResponse userobj, HTTPS_CALLBACK_ERROR error);
    public delegate void HTTPSClientResponseCallbackEx(HttpsClientResponse userobj, HTTPS_CALLBACK_ERROR error, object userSpecifiedObject);
    public delegate void HttpsStreamRequestCallbackEx(HttpsClientRequest request, HTTPS_CALLBACK_ERROR error, object status);
    public delegate void HttpsStreamResponseCallbackEx(HttpsClientRequest request, HTTPS_CALLBACK_ERROR error, object status);
}

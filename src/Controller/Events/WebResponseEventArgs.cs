using System;

namespace BelveVo.Controller.Events
{
    /// <summary>
    /// A finished response: the text or the bytes, as the request's reader gave them, and the
    /// cookies the reply set, each as "name=value;" (e.g. "id=5; user=bob;").
    /// </summary>
    public class WebResponseEventArgs : EventArgs
    {
        public WebResponseEventArgs(string responseString, byte[] responseBytes, string cookie)
        {
            ResponseString = responseString;
            ResponseBytes = responseBytes;
            Cookie = cookie;
        }

        public string ResponseString { get; private set; }
        public byte[] ResponseBytes { get; private set; }
        public string Cookie { get; private set; }
    }
}

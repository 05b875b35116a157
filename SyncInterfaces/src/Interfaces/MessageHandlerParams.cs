using System.Net;

namespace SyncInterfaces.Interfaces
{
    /// <summary>
    /// Options for building an HTTP message handler.
    /// </summary>
    public class MessageHandlerParams
    {
        public MessageHandlerParams()
        {
        }

        /// <summary>
        /// if true, use proxy from windows setting
        /// </summary>
        public bool UseProxy { get; set; }

        /// <summary>
        /// When true, the handler uses CookieContainer for requests.
        /// </summary>
        public bool UseCookies { get; set; }
        public CookieContainer CookieContainer { get; set; }

        /// <summary>
        /// Explicit proxy, used apart from the Windows setting chosen by UseProxy.
        /// </summary>
        public IWebProxy Proxy { get; set; }
    }
}

/*
 * Builds a new HttpClientHandler on each GetMessageHandler call, copying the cookie and proxy
 * settings from the passed MessageHandlerParams.
 */
using System.Net.Http;
using SyncInterfaces.Interfaces;

namespace WELRAREX
{
    public class HttpHandlerProvider : IHttpMessageHandlerProvider
    {
        public HttpMessageHandler GetMessageHandler(MessageHandlerParams handlerParams)
        {
            return new HttpClientHandler()
            {
                UseCookies = handlerParams.UseCookies,
                UseProxy = handlerParams.UseProxy,
                Proxy = handlerParams.Proxy,
                CookieContainer = handlerParams.CookieContainer
            };
        }
    }
}

/*
 * Returns an HttpMessageHandler chosen for the given MessageHandlerParams value.
 */
using SyncInterfaces.Models;
using System.Net.Http;

namespace SyncInterfaces.Interfaces
{
	public interface IHttpMessageHandlerProvider
	{
		HttpMessageHandler GetMessageHandler(MessageHandlerParams handlerParams);
	}
}

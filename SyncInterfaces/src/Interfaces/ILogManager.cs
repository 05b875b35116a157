/*
 * Accepts ServerLog entries; its lifecycle and flush calls report success as bool.
 */
using SyncInterfaces.Models;

namespace SyncInterfaces.Interfaces
{
	public interface ILogManager
	{
		bool Init(IAppContext appContext);

		bool End();

		void Add(ServerLog log);

		bool Flush();
	}
}

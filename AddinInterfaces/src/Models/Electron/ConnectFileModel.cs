/*
 * Payload carrying only the file guid, which the constructor hands to its base.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron
{
	[DataContract]
	public class ConnectFileModel : ElectronModel
	{
		public ConnectFileModel(string guid) : base(guid)
		{
		}
	}
}

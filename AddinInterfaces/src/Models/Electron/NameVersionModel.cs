/*
 * Name and version payload; IsLatestVersion is taken from the server data only when it is not
 * document-location based, otherwise it stays false.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron
{
	[DataContract]
	public class NameVersionModel : VersionOrGuidModel
	{
		public NameVersionModel(string guid, ManagedFileServerData serverData) : base(guid, serverData)
		{
			if (!serverData.IsDocumentLocationBased)
			{
				IsLatestVersion = serverData.IsLatestVersion;
			}
		}
		[DataMember(Name = "isLatestVersion")]
		public bool IsLatestVersion { get; set; }
	}
}

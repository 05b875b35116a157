/*
 * Lists sync progress states. No member sets a number, so each takes its position counting from
 * NotStarted = 0; for example, QueryingLocalDB is 7 and Created, the last, is 17. The contract
 * name is fixed as SyncStatus.
 */
using System.Runtime.Serialization;

namespace SyncInterfaces.Models
{
	[DataContract(Name = "SyncStatus")]
	public enum SyncStatus
	{
		[EnumMember(Value = "NotStarted")]
		NotStarted,

		[EnumMember(Value = "Querying")]
		Querying,

		[EnumMember(Value = "Uploading")]
		Uploading,

		[EnumMember(Value = "Finished")]
		Finished,

		[EnumMember(Value = "Initializing")]
		Initializing,

		[EnumMember(Value = "CompareVersions")]
		CompareVersions,

		[EnumMember(Value = "FinishedNoSync")]
		FinishedNoSync,

		[EnumMember(Value = "QueryingLocalDB")]
		QueryingLocalDB,

		// Members the services name (008, 011, 015), appended so stored values keep their numbers.
		[EnumMember(Value = "Pending")]
		Pending,

		[EnumMember(Value = "New")]
		New,

		[EnumMember(Value = "Completed")]
		Completed,

		[EnumMember(Value = "CompletedAfterDelete")]
		CompletedAfterDelete,

		/// <summary>
		/// Query (12) and Init (13) are values distinct from Querying (1) and Initializing (4).
		/// </summary>
		[EnumMember(Value = "Query")]
		Query,

		[EnumMember(Value = "Init")]
		Init,

		[EnumMember(Value = "Running")]
		Running,

		[EnumMember(Value = "Error")]
		Error,

		[EnumMember(Value = "Conflict")]
		Conflict,

		[EnumMember(Value = "Created")]
		Created,
	}
}

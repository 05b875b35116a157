/*
 * Holds a flag for whether items exist and the command names for embedded items; as consts, the
 * names are compiled into each caller.
 */
namespace Talvezo.DotNet.Models.PublishItems;
using System.Runtime.Serialization;

[DataContract]
public class PublishItemsMetadata
{
    [DataMember(Name = "has_items")]
    public bool HasItems { get; set; }
}

public class EmbeddedItemCommands
{
    public const string EditRange = "editRange";
    public const string Delete = "delete";
    public const string DeleteUnlinked = "deleteUnlinked";
}

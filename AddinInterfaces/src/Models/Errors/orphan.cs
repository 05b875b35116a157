/*
 * A static, concurrent two-level map holds DeletedSchemaInfo records under an outer and an inner
 * string key, shared across threads for the process's lifetime.
 */
using System.Collections.Concurrent;

namespace AddinInterfaces.Models.Errors;

public sealed class DeletedSchemaInfo
{
    public int SchemaId;
    public string SchemaName;
    public string ErrorCode;
}

public static class OrphanSchemaCache
{
    public static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, DeletedSchemaInfo>> KnownDeletedSchemas =
        new ConcurrentDictionary<string, ConcurrentDictionary<string, DeletedSchemaInfo>>();
}

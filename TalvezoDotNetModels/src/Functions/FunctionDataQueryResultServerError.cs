/*
 * Holds a server error message whose equality and hash both rest on Msg alone, and a nullable flag
 * with three states: true, false or unset.
 */
namespace Talvezo.DotNet.Models.Functions;

using System.Runtime.Serialization;

public class CellDrFunctionsStatus
{
    public bool? AreAllDrFunctionsMissingValues { get; set; }
}

[DataContract]
public class FunctionDataQueryResultServerError
{
    [DataMember(Name = "msg")]
    public string Msg { get; set; }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        var p = obj as FunctionDataQueryResultServerError;

        return p != null && Equals(p);
    }

    /// <summary>
    /// Uses the hash of Msg, so equal messages give equal hashes.
    /// </summary>
    public override int GetHashCode()
    {
        return Msg?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Uses ordinal string comparison: two null messages are equal, and messages that differ only
    /// in case are not.
    /// </summary>
    public bool Equals(FunctionDataQueryResultServerError other)
    {
        if (other == null) return false;
        return other.Msg == Msg;
    }
}

namespace AddinInterfaces.Interfaces;

/// <summary>
/// A ribbon filter bound to a table, identified by id and name.
/// </summary>
public interface IFilter
{
    bool IsGlobal { get; }

    int Id { get; }

    int TableId { get; }

    /// <summary>
    /// Key used by the filter function to refer to this filter.
    /// </summary>
    string KeyForFilterFunction { get; }

    string Name { get; }

    /// <remarks>
    /// Note that this isn't really part of this object (since it's a UI property) but it's useful for all inheriting classes
    /// Also, this can't be set in the constructor, since otherwise the object has to know how to create the inheriting classes
    /// </remarks>
    IDisplayNameResolver DisplayNameResolver { get; set; }

    /// <summary>
    /// Named range whose value this filter drives.
    /// </summary>
    string ControlledNamedRange { get; }

    string KeyForRibbon { get; }
}

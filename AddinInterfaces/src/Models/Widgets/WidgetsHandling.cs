/*
 * Holds the per-file widget registry: a thread-safe map from file path to that file's Widgets. It
 * also provides a case-insensitive dictionary of flat function data and a helper for merging
 * dictionaries. For creates a file's Widgets on first use and hands it the registry's current
 * Ctrl. The id lists walk every file's widgets.
 */
using Talvezo.DotNet.Utils.Extensions;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace AddinInterfaces.Models.Widgets;

public static class DictionaryExtensions
{
    /// <summary>
    /// Builds a new map from me and then each other in turn, so later dictionaries win on shared
    /// keys. For example, {a:1} merged with {a:2,b:3} gives {a:2,b:3}. me is not changed, and the
    /// result uses T's default comparer rather than me's.
    /// </summary>
    public static T MergeLeft<T, K, V>(this T me, params IDictionary<K, V>[] others) where T : IDictionary<K, V>, new()
    {
        var newMap = new T();
        List<IDictionary<K, V>> lr = new() { me };
        foreach (var src in lr.Concat(others))
        {
            foreach (var p in src)
                newMap[p.Key] = p.Value;
        }

        return newMap;
    }
}

public class NewFunctionData : Dictionary<string, FlatDataCaseSensitive>
{
    /// <summary>
    /// The copied entries are rebuilt under a case-insensitive comparer. Keys that differ only in
    /// casing would collide here.
    /// </summary>
    public NewFunctionData(Dictionary<string, FlatDataCaseSensitive> dict) : base(dict, StringComparer.InvariantCultureIgnoreCase)
    {
    }

    public NewFunctionData() : base(StringComparer.InvariantCultureIgnoreCase)
    {
    }

    public NewFunctionData Clone()
    {
        // Creates a new outer dictionary that keeps case-insensitive lookup. Each value goes into
        // the clone as-is.
        return new NewFunctionData(this.ToDictionary(entry => entry.Key, entry => entry.Value));
    }
}

/// <summary>
///     Collection of Widgets for each file
///     Key: Serialized full path and file name
///     Value: Widgets
/// </summary>
public class FileWidgets : ConcurrentDictionary<string, Widgets>
{
    public ControlObjects Ctrl { get; set; }

    /// <summary>
    /// Ctrl is read when the file's Widgets is created. Setting Ctrl later does not reach Widgets
    /// that already exist.
    /// </summary>
    public Widgets For(string file) => GetOrAdd(file, _ => new Widgets { Ctrl = Ctrl });

    public void CleanAllData()
    {
        foreach (var widgets in Values) widgets.CleanAllData();
    }

    public Widgets For(AddinInterfaces.Interfaces.ICallContext context) => For(context.FilePath);

    public List<string> AllFiles => Keys.ToList();

    /// <summary>
    /// Gathers SchemaId from every widget in every file whose config is neither a new formula nor a
    /// metric. Duplicates across files are kept.
    /// </summary>
    public List<int> AllNonFunctionWidgetIds
    {
        get
        {
            var ret = new List<int>();
            foreach (var widgets in Values)
                ret.AddRange(widgets.Values.Where(a => !a.Config.IsNewFormula() && !a.Config.IsMetric()).Select(o => o.SchemaId));

            return ret;
        }
    }

    public List<int> AllFunctionWidgetIds
    {
        get
        {
            var ret = new List<int>();
            // Function ids come from each file's own Widgets.AllFunctionWidgetIds.
            foreach (var widgets in Values) ret.AddRange(widgets.AllFunctionWidgetIds);

            return ret;
        }
    }
}

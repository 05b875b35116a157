/*
 * Models a forecast action, a split of the year into actual and forecast months, a forecast
 * function with its parameters, and the metadata and scenario tags that go with them.
 * ForecastModuleModel pairs metadata with an action, and the extension method checks a cycle
 * split.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talvezo.DotNet.Models.ForecastModule;

public class ForecastModuleActionModel
{
    public string Action { get; set; }

    public List<int> Months { get; set; } = new List<int>();

    /// <summary>
    /// Months are compared in order, so [1,2] and [2,1] differ; Action is compared as an ordinal
    /// string.
    /// </summary>
    public override bool Equals(object obj)
    {
        var other = obj as ForecastModuleActionModel;
        return other != null
            && other.Action == this.Action
            && other.Months.SequenceEqual(this.Months);
    }

    /// <summary>
    /// Months keeps its empty initializer, so IsEmpty returns true for the result.
    /// </summary>
    public static ForecastModuleActionModel CreateDefault()
    {
        return new ForecastModuleActionModel
        {
            Action = "DoNothing",
        };
    }

    /// <summary>
    /// True only when the action is "DoNothing" and no months are listed; either condition alone is
    /// not enough.
    /// </summary>
    public bool IsEmpty()
    {
        return Action == "DoNothing" && !Months.Any();
    }
}

public class ForecastModuleCycleModel
{
    public int Actual { get; set; }

    public int Forecast { get; set; }
}

public static class ForecastModuleExtensions
{
    /// <summary>
    /// True only for a non-null cycle whose two counts sum to 12, e.g. 8 actual and 4 forecast; 8
    /// and 5 fails. Neither count is checked on its own.
    /// </summary>
    public static bool Validate(this ForecastModuleCycleModel cycleModel)
    {
        return cycleModel != null && cycleModel.Actual + cycleModel.Forecast == 12;
    }
}

[DataContract]
public class ForecastModuleFunction
{
    [DataMember]
    public string Formula { get; set; }

    [DataMember]
    public string FunctionName { get; set; }
    
    [DataMember]
    public List<FormulaParamAndValue> Params { get; set; } = new List<FormulaParamAndValue>();
}

[DataContract]
public class FormulaParamAndValue
{
    [DataMember]
    public string Param { get; set; }

    [DataMember]
    public FormulaParamValue ParamValue { get; set; }
}

[DataContract]
public class FormulaParamValue
{
    [DataMember]
    public string FormulaParamValueKind { get; set; }

    [DataMember]
    public string Value { get; set; }
}

[DataContract]
public class ForecastModuleMetadata
{
    [DataMember(Name = "ApplyTo")]
    public string ApplyTo { get; set; }

    [DataMember(Name = "RawFunction")]
    public string RawFunction { get; set; }
    
    /// <summary>
    /// Newtonsoft puts JSON properties that match no other member here when reading and writes them
    /// back when writing, so unknown keys survive a round trip.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JToken> AdditionalData { get; set; }
}

public class ForecastModuleModel
{
    public ForecastModuleMetadata Metadata { get; set; }

    public ForecastModuleActionModel Action { get; set; }
}

[DataContract]
public class ForecastModuleTagsModel
{
    public string CurrentScenario { get; set; }

    public string NewScenario { get; set; }

    public string CurrentPlanCycle { get; set; }

    public string NewPlanCycle { get; set; }

    public int FiscalMonth { get; set; }
}

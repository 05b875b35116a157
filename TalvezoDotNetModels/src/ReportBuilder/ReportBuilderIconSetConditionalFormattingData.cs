/*
 * Serializes icon-set conditional formatting: an icon set number and, keyed by integer, a
 * criterion made of a value, a type and an operator. IconCriteria has no initializer, so it stays
 * null unless it is set or read from input.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models.ReportBuilder;

[DataContract]
public class ReportBuilderIconSetConditionalFormattingData
{
    [DataMember(Name = "icon_set")]
    public int IconSet { get; set; }

    [DataMember(Name = "icon_criteria")]
    public Dictionary<int, IconCriterion> IconCriteria { get; set; }
}

[DataContract]
public class IconCriterion
{
    [DataMember(Name = "value")]
    public double Value { get; set; }

    [DataMember(Name = "type")]
    public int Type { get; set; }

    [DataMember(Name = "operator")]
    public int Operator { get; set; }
}

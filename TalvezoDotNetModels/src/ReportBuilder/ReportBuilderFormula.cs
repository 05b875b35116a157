using System.Collections.Generic;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Interface;

namespace Talvezo.DotNet.Models.ReportBuilder
{
    /// <summary>
    /// Represents a function call as a name and a list of parameters; parameters may hold nested
    /// formulas, so DoDecode recurses through the whole tree.
    /// </summary>
    [DataContract]
    public class ReportBuilderFormula : IHtmlDecode
    {
        [DataMember(Name = "function")]
        public string Function { get; set; }

        [DataMember(Name = "parameters")]
        public List<ReportBuilderFormulaParameter> Parameters { get; set; } = new List<ReportBuilderFormulaParameter>();

        public void DoDecode()
        {
            Function = Function?.HtmlDecode();
            // Each element must be non-null, since DoDecode is called on it directly; a null list
            // is skipped.
            Parameters?.ForEach(p => p.DoDecode());
        }
    }
}

/*
 * Data contract carrying a built formula and its function id, serialized as buildedFormula and
 * functionId, along with the inherited widget context fields.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Functions
{
    [DataContract]
    public class FunctionBuilder : WidgetExternalInfo
    {
        [DataMember(Name = "buildedFormula")]
        public string Formula { get; set; }

        [DataMember(Name = "functionId")]
        public string FunctionId { get; set; }        
    }
}

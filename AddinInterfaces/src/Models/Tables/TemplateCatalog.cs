/*
 * A list of template catalog items, marked as a data contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Tables
{
    [DataContract]
    public class TemplateCatalog : List<TemplateCatalogItem>
    {
    }
}

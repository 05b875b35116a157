/*
 * List of RibbonFilter. GetByTemplateId returns a new list of the filters whose TableId equals the
 * given id and leaves this list unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;

namespace Talvezo.DotNet.Models.Filters
{
    [DataContract]
    public class RibbonFilters : ListBaseRef<RibbonFilter>
    {
        public RibbonFilters()
        {
        }

        public RibbonFilters(IEnumerable<RibbonFilter> other) : base(other)
        {
        }

        public RibbonFilters GetByTemplateId(int templateId)
        {
            return new RibbonFilters(this.Where(k => k.TableId == templateId));
        }
    }
}

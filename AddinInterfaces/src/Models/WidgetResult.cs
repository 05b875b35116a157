/*
 * Holds one row of result parameters as name/value pairs. Bare values each get an empty name;
 * given pairs are copied in their order.
 */
using System.Collections.Generic;
using System.Linq;

namespace AddinInterfaces.Models
{
    public class WidgetResult
    {
        public List<KeyValuePair<string, object>> Params { get; } = new List<KeyValuePair<string, object>>(32);

        public WidgetResult(object[] values)
        {
            this.Params.AddRange(values.Select(a => new KeyValuePair<string, object>("", a)));
        }

        public WidgetResult(List<KeyValuePair<string, object>> values)
        {
            Params.AddRange(values);
        }
    }
}

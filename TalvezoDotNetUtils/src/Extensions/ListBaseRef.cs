using System.Collections.Generic;

namespace Talvezo.DotNet.Utils.Extensions
{
    /// <summary>Base for the models' reference-typed lists.</summary>
    public class ListBaseRef<T> : List<T>
    {
        public ListBaseRef()
        {
        }

        public ListBaseRef(IEnumerable<T> items) : base(items)
        {
        }
    }
}

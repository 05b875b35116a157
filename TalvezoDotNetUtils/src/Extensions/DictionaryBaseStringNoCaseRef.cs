using System;
using System.Collections.Generic;

namespace Talvezo.DotNet.Utils.Extensions
{
    /// <summary>A dictionary keyed by text without regard to case.</summary>
    public class DictionaryBaseStringNoCaseRef<T> : Dictionary<string, T>
    {
        public DictionaryBaseStringNoCaseRef() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>The value of the key, or the default when the key is missing.</summary>
        public T Get(string key)
        {
            return key != null && TryGetValue(key, out var value) ? value : default;
        }
    }
}

/*
 * Attribute base class carrying a Name that DynamicLoader matches, ignoring case, against
 * requested provider names.
 */
using System;

namespace Talvezo.DotNet.WinUtils
{
    public class AttributeBase : Attribute
    {
        public AttributeBase()
        {
        }

        public string Name { get; set; }
    }
}

/*
 * Declares two internal attributes: an empty marker in Microsoft.CodeAnalysis, and a module-level
 * attribute whose constructor stores its integer in Version.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute { }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        public RefSafetyRulesAttribute(int a) => Version = a;
    }
}

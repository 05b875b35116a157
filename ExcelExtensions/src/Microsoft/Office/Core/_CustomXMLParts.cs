/*
 * Declares the two members of Office's CustomXMLParts that this code calls, adding a part and
 * enumerating parts, as the same type as Office's interface with this Guid.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [ComImport, Guid("000CDB09-0000-0000-C000-000000000046"), TypeIdentifier, DefaultMember("Item")]
    public interface _CustomXMLParts : _IMsoDispObj, IEnumerable
    {
        /// <summary>
        /// XML defaults to an empty string; callers pass Type.Missing to leave SchemaCollection
        /// out.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809347)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CustomXMLPart Add([Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr), In] string XML, [Optional, MarshalAs(UnmanagedType.Struct), In] object SchemaCollection);
        /// <summary>
        /// The marshaler turns the COM enumerator into an IEnumerator, so foreach works over the
        /// parts.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}

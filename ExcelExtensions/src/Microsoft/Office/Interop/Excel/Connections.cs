/*
 * Declares Excel's workbook Connections collection with enumeration only, matched to Excel's
 * interface by this Guid.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), DefaultMember("_Default"), Guid("00024486-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Connections : IEnumerable
    {
        /// <summary>
        /// The marshaler adapts the COM enumerator to IEnumerator, so foreach yields each
        /// connection as an object; no other member of the collection is reachable through this
        /// type.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        new IEnumerator GetEnumerator();
    }
}

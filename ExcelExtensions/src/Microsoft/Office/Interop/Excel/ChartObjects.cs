/*
 * Declares Excel's ChartObjects collection with only enumeration and indexed lookup, so a sheet's
 * embedded charts can be walked with foreach or fetched one at a time.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [TypeIdentifier]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("000208D0-0000-0000-C000-000000000046")]
    [DefaultMember("_Default")]
    public interface ChartObjects : IEnumerable
    {
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        /// <summary>
        /// DefaultMember points at _Default, which takes a number or a name as Index and returns
        /// the item as an IDispatch object that callers cast to ChartObject.
        /// </summary>
        [DispId(0)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object _Default([MarshalAs(UnmanagedType.Struct), In] object Index);
    }
}

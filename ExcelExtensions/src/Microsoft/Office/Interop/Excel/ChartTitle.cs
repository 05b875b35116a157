/*
 * Declares only the Text property of Excel's ChartTitle, read and written through IDispatch by
 * DispId, as the same interface as Excel's with this Guid.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00020849-0000-0000-C000-000000000046")]
    [ComImport]
    public interface ChartTitle
    {
        /// <summary>
        /// Setting Text changes the title shown on the chart itself.
        /// </summary>
        [DispId(138)]
        string Text
        {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(138)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(138)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}

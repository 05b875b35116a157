/*
 * Redeclares Office's ribbon control COM interface; ComImport, Guid and TypeIdentifier make it
 * type-equivalent to Office's, exposing only Id at dispatch id 1.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [Guid("000C0395-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface IRibbonControl
    {
        [DispId(1)]
        string Id
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}

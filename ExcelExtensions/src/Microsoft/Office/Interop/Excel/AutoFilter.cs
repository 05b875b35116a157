/*
 * Declares Excel AutoFilter members, called through IDispatch by their DispIds: the filtered
 * range, its Filters collection, reapplying the filter and clearing it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("00024432-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	public interface AutoFilter
	{
		[DispId(197)]
		Range Range
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(197)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(1617)]
		Filters Filters
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(1617)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(2640)]
		void ApplyFilter();

		/// <summary>
		/// ShowAllData removes the filtering so every row shows again, whereas ApplyFilter
		/// reapplies the current criteria.
		/// </summary>
		[DispId(794)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void ShowAllData();
	}
}

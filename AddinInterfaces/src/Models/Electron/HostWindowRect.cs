/*
 * Screen rectangle of the host window, sent to the builder window and built from edge coordinates.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron
{
	[DataContract]
	public class HostWindowRect
	{
		// Minimised windows report their rect at (-32000, -32000); anything this
		// far off-screen (including exactly -32000) is treated as minimised and omitted.
		private const int MinimisedCoordinate = -32000;

		[DataMember(Name = "x")]
		public int X { get; set; }

		[DataMember(Name = "y")]
		public int Y { get; set; }

		[DataMember(Name = "width")]
		public int Width { get; set; }

		[DataMember(Name = "height")]
		public int Height { get; set; }

		/// <summary>
		/// Returns null when the window is minimised, off-screen or of zero or negative size.
		/// Otherwise left 100, top 50, right 900, bottom 650 gives X 100, Y 50, width 800 and
		/// height 600.
		/// </summary>
		public static HostWindowRect FromEdges(int left, int top, int right, int bottom, bool minimised)
		{
			if (minimised || left <= MinimisedCoordinate || top <= MinimisedCoordinate)
			{
				return null;
			}

			int width = right - left;
			int height = bottom - top;
			if (width <= 0 || height <= 0)
			{
				return null;
			}

			return new HostWindowRect { X = left, Y = top, Width = width, Height = height };
		}
	}
}

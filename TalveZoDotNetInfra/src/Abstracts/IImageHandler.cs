/*
 * Declares building placeholder images as MemoryStreams, for a missing widget or an oversized cell
 * area; both default to 480 by 320.
 */
using System.IO;

namespace Talvezo.DotNet.Infra.Abstracts
{
    public interface IImageHandler
    {
        MemoryStream GetPptNoWidgetPlaceHolderImage(int widgetId, int width = 480, int height = 320);
        MemoryStream GetRectSizeTooBigPlaceHolderImage(int totalCells, int maxVisibleCellsCount, int width = 480, int height = 320);
    }
}

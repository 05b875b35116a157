/*
 * Abstracts a generic range, exposing its cells as a sequence and the worksheet that holds it.
 */
using System.Collections.Generic;

namespace TalveZo.DotNet.Infra.Abstracts
{
    public interface IRangeWrapper<TRange, TWorksheet, TCell>
        where TWorksheet : class
        where TCell : class
    {
        IEnumerable<TCell> GetCells(TRange range);
        TWorksheet GetWorksheet(TRange range);
    }
}

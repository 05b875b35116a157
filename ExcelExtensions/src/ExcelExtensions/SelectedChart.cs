/*
 * Adapts an Excel Chart to ISelectedObject. Name is the chart title and Address is the name of the
 * containing ChartObject. Rename and Select go through the chart helpers in ExcelExtensions, which
 * log failures instead of throwing.
 */
using System;
using Talvezo.DotNet.Utils.Extensions;
using Microsoft.Office.Interop.Excel;
using static Talvezo.DotNet.Utils.ExceptionUtils;

namespace ExcelExtensions
{
    public class SelectedChart : ISelectedObject
    {
        private static readonly string _type = "chart";

        public SelectedChart(Chart chart)
        {
            Chart = chart;
        }

        public Chart Chart { get; }
        public string Name => Chart.TryGetChartTitle();
        public static string TypeName => _type.ProperCase();
        public string Type => _type;

        public bool Rename(string newName)
        {
            bool renamed = false;
            try
            {
                // Compares the name read back after the rename with newName. A failed rename
                // returns null, which never equals a non-null newName.
                renamed = (Chart.TryRenameChart(newName) == newName);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(Rename));
            }

            return renamed;
        }

        public string Address => Chart.TryGetName();

        public void Select()
        {
            Chart.TrySelect();
        }
    }
}

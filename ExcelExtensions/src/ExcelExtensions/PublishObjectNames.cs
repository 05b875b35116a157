/*
 * Picks the name to use for a selected object: a SelectedChart's Address when chartAware is set,
 * otherwise the object's Name, or null for a null object.
 */
using Talvezo.DotNet.Utils.Logging;
using Microsoft.Office.Interop.Excel;

namespace ExcelExtensions {
    public static class PublishObjectNames {
        

        public static string CurrentName(ISelectedObject selectedObject, bool chartAware) {

            if (chartAware) {
                if (selectedObject is SelectedChart selectedChart) {
                    return selectedChart.Address;
                }
            }
            return selectedObject?.Name;
        }
    }
}

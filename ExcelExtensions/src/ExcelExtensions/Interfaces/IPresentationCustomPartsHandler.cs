/*
 * Contract for deleting, finding, writing and reading custom XML parts on a PowerPoint
 * presentation, where parts are located by how their XML begins and values are typed through a
 * generic parameter.
 */
using Microsoft.Office.Core;

#pragma warning disable 1591

namespace ExcelExtensions.Interfaces
{
    public interface IPresentationCustomPartsHandler
    {
        void TryDeleteCustomPart(Microsoft.Office.Interop.PowerPoint.Presentation presentation, string startsWith);

        CustomXMLPart TryGetGlobalCustomPart(Microsoft.Office.Interop.PowerPoint.Presentation presentation, string startsWith);

        bool TrySetCustomPart<T>(Microsoft.Office.Interop.PowerPoint.Presentation presentation, string customPartName, T value);

        T GetCustomPart<T>(Microsoft.Office.Interop.PowerPoint.Presentation presentation, string customPartName);
    }
}

/*
 * Describes the running host document context. It exposes the cell, application, document, sheet
 * and slide as untyped objects, along with the file path. It also offers custom-property editing,
 * save, save-as and PDF export that return success flags, switches for events and screen updating,
 * and the active window as a WindowWrapper.
 */
using System.Collections.Generic;
using Talvezo.DotNet.WinUtils.WinForms;

namespace AddinInterfaces.Interfaces
{
    public interface IRunningAppContextArgs
    {
        object Cell { get; }
        object App { get; }
        object Document { get; }
        object Sh { get; }
        object Slide { get; }
        string File { get; }
        void UpdateFileName(string file);
        void SetCustomProperties(Dictionary<string, string> propVal);
        void RemoveCustomProperties(List<string> propVal);
        string GetPropertyValue(string name);
        bool Save();
        bool SaveAs(string fullPath);
        bool SaveToPdf(string fullPath);
        void EnableEvents(bool enable);
        void EnableScreenUpdating(bool enable);
        object GetSaveAsFilename(string fileName);
        WindowWrapper ActiveWin32Window();
    }
}

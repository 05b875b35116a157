/*
 * Holds settings looked up by file name. OnFileNameChanged receives both the old and the new name,
 * and the bool? getter can return null.
 */
namespace AddinInterfaces.Interfaces;

public interface ICachedSettingsManager
{
    void OnFileNameChanged(string oldFile, string newFile);

    bool? IsUsingCachedValuesForDrFunctions(string fileName);
    void SetIsUsingCachedValuesForDrFunctions(string fileName, bool mode);

    string GetSheetNameForCalculateValue(string fileName);

    void SetSheetNameForCalculateValue(string fileName, string sheetName);
}

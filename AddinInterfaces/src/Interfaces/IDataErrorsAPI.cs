/*
 * Contract for a per-file store of DataError entries: adding, reading, counting, and clearing by
 * file, type, source, id or id list. A parameterless ClearAll sits beside the per-file overload.
 * Three events cover additions, removals and file-wide clears.
 */
using System.Collections.Generic;
using AddinInterfaces.Models.Errors;

namespace AddinInterfaces.Interfaces
{
    public interface IDataErrorsAPI
    {
        void Add(DataError dataError);
        void ClearAll();
        void ClearAll(string file);
        void ClearAllForType(string file, DataErrorType type);
        void ClearAllForSource(string file, DataErrorSource source);
        void ClearForId(string file, int id);
        void ClearForIds(string file, List<int> ids);
        DataErrors Get(string file);
        int CountForFile(string file);
        int CountForFileBySeverity(string file, DataErrorSeverity severity);

        event NotifyAddRemoveDataErrors OnAddedError;
        event NotifyAddRemoveDataErrors OnRemoveError;
        event NotifyClearAllErrors OnFileClearErrors;
    }
}

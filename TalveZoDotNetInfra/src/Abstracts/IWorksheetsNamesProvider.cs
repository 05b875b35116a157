/*
 * Declares picking a sheet name, built from a prefix, that differs from the names already listed.
 */
using System.Collections.Generic;

namespace TalveZo.DotNet.Infra.Abstracts
{
    public interface IWorksheetsNamesProvider
    {
        string GetUniqueSheetName(IList<string> sheetNames, string prefix, bool startFromOne = false);
    }
}

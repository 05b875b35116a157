/*
 * Runs every check or one named check against a call context, and returns an IDataErrorResolver by
 * name.
 */
using System.Threading.Tasks;
using AddinInterfaces.Models.Errors;

namespace AddinInterfaces.Interfaces;

public interface IDataErrorsTester
{
    Task<bool> RunAll(ICallContext context, bool isFileOpening);

    Task<ErrorTestResult> ValidateByName(ICallContext context, string name);

    IDataErrorResolver GetByName(string name);
}

/*
 * Letter-case transforms; none, value 0, is the default.
 */
namespace AddinInterfaces.Models
{
    public enum LetterCaseMethod
    {
        none,
        lowercase,
        uppercase,
        capitalize,
        proper
    }
}

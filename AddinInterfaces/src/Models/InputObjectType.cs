/*
 * Kinds of input object; editInput, value 0, is the default.
 */
namespace AddinInterfaces.Models
{
    public enum InputObjectType
    {
        editInput,
        dateInput,
        excelList,
        filterList
    }
}

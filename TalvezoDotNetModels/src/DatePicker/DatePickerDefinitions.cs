/*
 * Holds a single string constant for date picker code to reference.
 */
namespace Talvezo.DotNet.Models.DatePicker
{
    public static class DatePickerDefinitions
    {
        public const string DatePickerForConnectFF = "date_picker_for_connect";
    }
}

/*
 * Holds the description texts attached to the date picker's original named range and to the
 * reference-date range that follows the user's selection.
 */
namespace Talvezo.DotNet.Infra.Constants
{
    public class DatePickerConstants
    {
        public const string DatePickerNameRangeDescription = "Original named range for the selected reference date";
        public const string ReferenceDateNameRangeDescription = "Represents the selected reference date, changes dynamically with reference date selection";
    }
}

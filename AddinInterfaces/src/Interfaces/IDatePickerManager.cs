/*
 * Contract for reading, setting and clearing a date-picker value through a call context. The value
 * is exposed both as a DateTime and as a long Unix timestamp, and the setter accepts null.
 */
using System;

namespace AddinInterfaces.Interfaces
{
    public interface IDatePickerManager
    {
        bool IsDatePickerValueExists(ICallContext context);
        DateTime GetDatePickerValue(ICallContext context);

        long GetDatePickerValueAsUnixTimestampLong(ICallContext context);
        void SetDatePickerValue(ICallContext context, DateTime? datePickerValue);
        bool ClearDatePickerValue(ICallContext context);
        void UpdateDatePickerNameRanges(ICallContext context);
        bool IsDatePickerFormula(string formula);
    }
}

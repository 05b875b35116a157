/*
 * Holds a workbook's reference date and reporting currency and lets a block of work share one
 * reading of them. A reading asks the date picker and addin managers. A scope stores that snapshot
 * in an AsyncLocal, and the getters use the snapshot instead of a fresh read until the returned
 * handle is disposed.
 */
using System;
using System.Threading;
using AddinInterfaces.Interfaces;
using SyncInterfaces.Interfaces;

namespace AddinInterfaces.Models
{
    /// <summary>
    /// Immutable workbook-level request inputs (reference date and currency code).
    /// </summary>
    public sealed class WorkbookRequestInputs
    {
        public WorkbookRequestInputs(long? referenceDate, string currencyCode)
        {
            ReferenceDate = referenceDate;
            CurrencyCode = currencyCode;
        }

        public long? ReferenceDate { get; }

        public string CurrencyCode { get; }
    }

    public static class WorkbookRequestInputsExtensions
    {
        /// <summary>
        /// AsyncLocal flows into async work started while it is set; a value set inside such work
        /// does not flow back to the caller.
        /// </summary>
        private static readonly AsyncLocal<WorkbookRequestInputs> Current = new AsyncLocal<WorkbookRequestInputs>();

        public static WorkbookRequestInputs GetWorkbookRequestInputs(this ControlObjects ctrl, ICallContext context)
        {
            return Current.Value ?? ReadWorkbookRequestInputs(ctrl, context);
        }

        public static string GetWorkbookCurrencyCode(this ControlObjects ctrl, ICallContext context)
        {
            // Inside a scope the snapshot's currency is returned even when it is null, without
            // asking the addin manager again.
            WorkbookRequestInputs current = Current.Value;
            return current == null
                ? ctrl.AddinManager?.GetReportingCurrencyOrNull(context)
                : current.CurrencyCode;
        }

        public static IDisposable BeginWorkbookRequestInputsScope(this ControlObjects ctrl, ICallContext context)
        {
            return UseWorkbookRequestInputs(ReadWorkbookRequestInputs(ctrl, context));
        }

        public static IDisposable UseWorkbookRequestInputs(WorkbookRequestInputs inputs)
        {
            // Disposing restores the value read here, so nested scopes must be disposed innermost
            // first to unwind correctly.
            WorkbookRequestInputs previous = Current.Value;
            Current.Value = inputs;
            return new SnapshotScope(previous);
        }

        public static WorkbookRequestInputs ReadWorkbookRequestInputs(this ControlObjects ctrl, ICallContext context)
        {
            long? referenceDate = null;
            IDatePickerManager datePickerManager = ctrl.DatePickerManager;
            // The reference date stays null when there is no date picker manager or when it
            // reports no value.
            if (datePickerManager != null && datePickerManager.IsDatePickerValueExists(context))
            {
                referenceDate = datePickerManager.GetDatePickerValueAsUnixTimestampLong(context);
            }

            return new WorkbookRequestInputs(referenceDate, ctrl.AddinManager?.GetReportingCurrencyOrNull(context));
        }

        private sealed class SnapshotScope : IDisposable
        {
            private readonly WorkbookRequestInputs _previous;

            public SnapshotScope(WorkbookRequestInputs previous)
            {
                _previous = previous;
            }

            public void Dispose()
            {
                Current.Value = _previous;
            }
        }
    }
}

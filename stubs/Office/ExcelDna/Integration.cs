// Stands in for the Office host (Excel-DNA's ExcelDna.Integration): the marker values and the macro queue the add-in library calls. Not a rebuild of Excel-DNA.
using System.Threading;

namespace ExcelDna.Integration
{
    /// <summary>Passed for an argument the user left out.</summary>
    public sealed class ExcelMissing
    {
        public static readonly ExcelMissing Value = new ExcelMissing();
        private ExcelMissing() { }
        public override string ToString() => "";
    }

    /// <summary>Passed for a reference to an empty cell.</summary>
    public sealed class ExcelEmpty
    {
        public static readonly ExcelEmpty Value = new ExcelEmpty();
        private ExcelEmpty() { }
        public override string ToString() => "";
    }

    public static class ExcelAsyncUtil
    {
        /// <summary>Excel runs the callback on its main thread once it is ready for a macro; the stand-in is always ready and runs it at once.</summary>
        public static void QueueAsMacro(SendOrPostCallback callback, object state) => callback(state);

        public static void QueueAsMacro(ExcelAction action) => action();
    }

    public delegate void ExcelAction();
}

using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.ExcelWrappers
{
    /// <summary>
    /// Provides access to named ranges in an Excel workbook.
    /// </summary>
    public class ExcelAppContext : IAppContext
    {
        private readonly Excel.Workbook _workbook;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelAppContext"/> class.
        /// </summary>
        /// <param name="workbook">The Excel workbook to operate on.</param>
        public ExcelAppContext(Excel.Workbook workbook)
        {
            // A null workbook is rejected here so later calls need no null checks.
            _workbook = workbook ?? throw new ArgumentNullException(nameof(workbook));
        }

        /// <summary>
        /// Gets an area (range) by its defined name.
        /// </summary>
        /// <param name="name">The name of the range.</param>
        /// <returns>An <see cref="IArea"/> representing the named range.</returns>
        /// <exception cref="ArgumentNullException">Thrown when name is null or empty.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the named range is not found.</exception>
        public IArea GetNamedRange(string name)
        {
            // Whitespace-only names are rejected too, and reported as ArgumentNullException.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            try
            {
                // Try to get the name from the workbook
                Excel.Name namedRange = null;
                
                // Use Item method to get the name
                try
                {
                    // Names.Item throws when the name is missing, so the exception drives the
                    // fallback to sheet-level names.
                    namedRange = _workbook.Names.Item(name);
                }
                catch
                {
                    // Fall back to the names of the active sheet
                    namedRange = ((Excel.Worksheet)_workbook.ActiveSheet)?.Names?.Item(name);
                }

                // A name that refers to a constant or formula rather than cells has no
                // RefersToRange and is reported as not found.
                var range = namedRange?.RefersToRange;
                if (range == null)
                {
                    throw new InvalidOperationException($"Named range '{name}' not found or has no RefersToRange.");
                }

                return new ExcelArea(range);
            }
            catch (Exception ex)
            {
                // Every failure, including the not-found case above, reaches the caller wrapped in
                // InvalidOperationException.
                throw new InvalidOperationException($"Failed to get named range '{name}'.", ex);
            }
        }

        /// <summary>
        /// Protects or unprotects a sheet based on the area provided.
        /// </summary>
        /// <param name="anyRange">An area that belongs to the sheet to protect/unprotect.</param>
        /// <param name="protect">True to protect, false to unprotect.</param>
        public void ProtectSheet(IArea anyRange, bool protect)
        {
            // Only an ExcelArea exposes the inner Excel range needed to reach its worksheet.
            if (!(anyRange is ExcelArea excelArea))
            {
                throw new ArgumentException("Area must be an ExcelArea for this context.", nameof(anyRange));
            }

            var worksheet = excelArea.InnerRange.Worksheet;
            if (worksheet == null)
            {
                return;
            }

            // Protect and Unprotect are called without a password, and any error from either is
            // swallowed, so the call never reports failure.
            if (protect)
            {
                try
                {
                    worksheet.Protect();
                }
                catch
                {
                    // Ignore if already protected
                }
            }
            else
            {
                try
                {
                    worksheet.Unprotect();
                }
                catch
                {
                    // Ignore if not protected
                }
            }
        }
    }
}

using System;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.ExcelWrappers
{
    /// <summary>
    /// Provides access to Excel Names collection.
    /// </summary>
    public class NamesWrapper
    {
        /// <summary>
        /// The collection may be null; this type does not check it.
        /// </summary>
        private readonly Names _names;

        /// <summary>
        /// Initializes a new instance of the <see cref="NamesWrapper"/> class.
        /// </summary>
        /// <param name="names">The Excel Names collection.</param>
        public NamesWrapper(Names names)
        {
            _names = names;
        }

        /// <summary>
        /// Gets the underlying Names collection.
        /// </summary>
        public Names GetNames()
        {
            return _names;
        }

        /// <inheritdoc />
        public int Count => _names.Count;

        /// <inheritdoc />
        public NameWrapper Item(string index)
        {
            // Item takes a name, index or local name in its three slots; only one is given and the
            // others are left missing.
            return new NameWrapper(_names.Item(index, Type.Missing, Type.Missing));
        }

        /// <inheritdoc />
        public NameWrapper Item(int index)
        {
            // Excel's Names indexes start at 1.
            return new NameWrapper(_names.Item(index, Type.Missing, Type.Missing));
        }
    }
}

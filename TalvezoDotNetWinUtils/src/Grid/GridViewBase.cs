using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Talvezo.DotNet.Utils;

namespace Talvezo.DotNet.WinUtils.Grid
{
    /// <summary>
    /// A DataGridView whose subclasses build their columns in Init. Each column's Name is its header
    /// text, so cells are found by header.
    /// </summary>
    public class GridViewBase : DataGridView
    {
        public virtual void Init()
        {
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        }

        /// <summary>
        /// Removes every row but the grid's new-row line; a failure is logged.
        /// </summary>
        public void SafeClearRows()
        {
            try
            {
                Rows.Clear();
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionWarn(ex, "SafeClearRows");
            }
        }

        protected DataGridViewColumn CreateTextBoxColumn(string name)
        {
            return new DataGridViewTextBoxColumn { Name = name, HeaderText = name };
        }

        protected DataGridViewColumn CreateComboBoxColumn(string name, List<string> items)
        {
            var column = new DataGridViewComboBoxColumn { Name = name, HeaderText = name };
            column.Items.AddRange(items.ToArray());
            return column;
        }

        protected DataGridViewColumn CreateGraphicsColumn(string name)
        {
            return new DataGridViewImageColumn { Name = name, HeaderText = name };
        }

        /// <summary>
        /// A button column whose every button shows the column's name.
        /// </summary>
        protected DataGridViewColumn CreateDeleteButton(string name)
        {
            return new DataGridViewButtonColumn { Name = name, HeaderText = name, Text = name, UseColumnTextForButtonValue = true };
        }
    }
}

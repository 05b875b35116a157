/*
 * Closes and disposes a form while swallowing exceptions, and replaces the selected entry of a
 * ListBox.
 */
using System.Windows.Forms;

namespace Talvezo.DotNet.WinUtils.WinForms
{
    public static class WinFormsUtils
    {
        public static void SafeCloseAndDispose(this Form form)
        {
            try
            {
                if (form == null)
                {
                    return;
                }

                // Close and Dispose are tried separately, so a throwing Close still lets the form
                // be disposed.
                try
                {
                    form.Close();
                }
                catch { }

                try
                {
                    form.Dispose();
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Requires a selection: SelectedIndex must be a valid index, not -1.
        /// </summary>
        public static void UpdateSelectedItem(this ListBox list, object item)
        {
            list.Items[list.SelectedIndex] = item;
        }
    }
}

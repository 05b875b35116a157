/*
 * Counts, checks or unchecks the items of a CheckedListBox from index startCount to the end,
 * leaving earlier items untouched.
 */
using System.Windows.Forms;

namespace Talvezo.DotNet.WinUtils.WinForms
{
    public static class ControlsExtensions
    {
        /// <summary>
        /// Only Checked states count, not Indeterminate; startCount 1 on four checked items gives
        /// 3, and a startCount past the end gives 0.
        /// </summary>
        public static int GetCheckedItemsCount(this CheckedListBox list, int startCount = 0)
        {
            int checkedCount = 0;
            for (int i = startCount; i < list.Items.Count; i++)
            {
                if (list.GetItemCheckState(i) == CheckState.Checked)
                    checkedCount++;
            }

            return checkedCount;
        }

        public static void CheckAllItems(this CheckedListBox list, int startCount = 0)
        {
            for (int i = startCount; i < list.Items.Count; i++)
                list.SetItemCheckState(i, CheckState.Checked);
        }

        public static void UnCheckAllItems(this CheckedListBox list, int startCount = 0)
        {
            for (int i = startCount; i < list.Items.Count; i++)
                list.SetItemCheckState(i, CheckState.Unchecked);
        }
    }
}

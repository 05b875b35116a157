/*
 * Keeps a fixed set of context-menu control ids and answers whether a given id belongs to it. The
 * set is built once, on first use of the class, from a literal list plus generated ids. Each
 * generated id joins a drill-down button name, or a numbered favorites slot, with each of the
 * postfixes. Contains is the only public entry, and it only reads the set.
 */
using System;
using System.Collections.Generic;

namespace AddinInterfaces.Interfaces.Analytics
{
    public static class ContextMenuControlIds
    {
        /// <summary>
        /// Every generated id ends with one of these postfixes, so adding a postfix adds one id per
        /// drill-down button and one per favorites slot.
        /// </summary>
        private static readonly string[] DrillDownPostfixes = new[] { "_menu", "_table_menu", "_preview_menu" };
        private static readonly string[] DrillDownButtons = new[]
        {
            "drill_down_ribbon_save_favorite",
            "drilldown_settings",
            "drilldown_by_pivot",
            "drilldown_list",
            "drilldown_clean",
        };
        /// <summary>
        /// Favorites slots run from 1 to this count inclusive. With three postfixes the loop adds
        /// 60 favorites ids, such as drilldown_by_pivot_favorites_1_menu.
        /// </summary>
        private const int DrillDownFavoritesCount = 20;

        /// <summary>
        /// Static initializers run in textual order, and the two arrays are declared above this
        /// line. If this field were moved above them, BuildIds would run while both arrays are
        /// still null.
        /// </summary>
        private static readonly HashSet<string> Ids = BuildIds();

        private static HashSet<string> BuildIds()
        {
            // Ordinal comparison makes lookups case-sensitive and culture-independent, so
            // refresh_menu matches but Refresh_Menu does not.
            var ids = new HashSet<string>(StringComparer.Ordinal)
            {
                "add_function_menu",
                "add_function_page_preview_menu",
                "add_function_table_menu",
                "add_table_menu",
                "ai_explain_menu",
                "ai_menu_root",
                "ai_variance_analysis",
                "comparative_analysis_menu",
                "comparative_analysis_page_preview_menu",
                "copy_embedded_picture_data_chart",
                "data_explorer_menu",
                "data_explorer_page_preview_menu",
                "data_explorer_table_menu",
                "drill_down_ribbon_save_favorite_pivot",
                "drilldown_settings_pivot",
                "edit_selected_function_menu",
                "edit_selected_function_page_preview_menu",
                "edit_selected_function_table_menu",
                "edit_selected_table_menu",
                "formula_bar_select_parameter",
                "formula_bar_select_parameter_menu",
                "manage_function_menu",
                "manage_function_page_preview_menu",
                "manage_function_table_menu",
                "manage_tables_table_menu",
                "refresh_menu",
                "refresh_page_preview_menu",
                "refresh_selected_cells_menu",
                "refresh_selected_cells_page_preview_menu",
                "refresh_selected_cells_table_menu",
                "refresh_table_table_menu",
                "report_functions_menu",
                "report_functions_page_preview_menu",
                "report_functions_table_menu",
                "table_table_menu",
            };

            // Each postfix contributes 5 button ids and 20 favorites ids, 75 generated ids in all.
            // HashSet.Add ignores any that repeat an id already present.
            foreach (var postfix in DrillDownPostfixes)
            {
                foreach (var button in DrillDownButtons)
                    ids.Add(button + postfix);
                for (var i = 1; i <= DrillDownFavoritesCount; i++)
                    ids.Add($"drilldown_by_pivot_favorites_{i}{postfix}");
            }

            return ids;
        }

        public static bool Contains(string controlId)
        {
            // Null and empty ids return false before the set is consulted.
            return !string.IsNullOrEmpty(controlId) && Ids.Contains(controlId);
        }
    }
}

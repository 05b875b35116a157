/*
 * Helpers that change DataTable schemas and contents in place. They remove, add and reorder
 * columns, merge one table's rows into another, export a table to CSV and escape text for LIKE
 * filter expressions. Several of them log failures through the shared exception-logging extensions
 * instead of throwing. As a result, callers get no exception when a column or cell is skipped or
 * an export fails.
 */
using Talvezo.DotNet.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Talvezo.DotNet.WinUtils
{
    public static class DataTableExtensions
    {
        public delegate string ReplaceColumnName(string name, int index);
        /// <summary>
        /// Predicate that MoveColumnToIndex uses to pick columns by name.
        /// </summary>
        public delegate bool MatchColumnName(string name);

        /// <summary>
        /// Names not in the table are ignored. A failure on one column is logged as a warning and
        /// the loop goes on with the rest.
        /// </summary>
        public static void RemoveColumns(this DataTable tbl, HashSet<string> columnNames)
        {
            foreach (var col in columnNames)
            {
                try
                {
                    if (tbl.Columns.Contains(col))
                    {
                        tbl.Columns.Remove(col);
                    }
                }
                catch (Exception ex)
                {
                    ex.LogExceptionWarn($"remove unwanted columns");
                }
            }
        }

        /// <summary>
        /// With no predicate, only the named column moves, and only if it exists. With a predicate,
        /// every matching column is moved to the same index in turn, so the last match ends up
        /// there. For example, with columns [A,X,B,Y], matches X and Y, and index 0, the result is
        /// [Y,X,A,B].
        /// </summary>
        public static void MoveColumnToIndex(this DataTable tbl, string columnName, int index = 0, MatchColumnName cb = null)
        {
            if (cb == null)
            {
                if (tbl.Columns.Contains(columnName) == false)
                {
                    return;
                }

                tbl.Columns[columnName].SetOrdinal(index);
            }
            else
            {
                // The names are collected into an array first, because SetOrdinal reorders the
                // column collection that would otherwise be enumerated while it changes.
                string[] columns = tbl.Columns.Cast<DataColumn>().Where(_ => cb(_.ColumnName)).Select(_ => _.ColumnName).ToArray();

                foreach (string c in columns)
                {
                    tbl.Columns[c].SetOrdinal(index);
                }
            }
        }

        /// <summary>
        /// Overwrites the file. The header and every non-null value are quoted, and each row is
        /// written as one line. Encoding.UTF8 makes the writer emit a byte order mark. Any
        /// exception, including I/O errors, is logged and not rethrown.
        /// </summary>
        public static void WriteToCsvFile(this DataTable dataTable, string filePath)
        {
            string seperator = ",";

            try
            {
                StringBuilder sb = new StringBuilder(1024);

                using (var sw = new StreamWriter(filePath, append: false, encoding: Encoding.UTF8, bufferSize: 4096))
                {
                    // Add header row
                    foreach (DataColumn dc in dataTable.Columns)
                    {
                        sb.Append(EscapeCsvItem(dc.ColumnName) + seperator);
                    }

                    // Decrementing Length drops the trailing separator, and the Remove call itself
                    // removes zero characters. For example, "A","B", becomes "A","B". With no
                    // columns, Length would become -1; that throws, and the catch below logs it.
                    sb.Remove(--sb.Length, 0);
                    sw.WriteLine(sb);
                    sb.Clear();

                    // Add data rows
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        sb.Clear();

                        // Walk through the item array of datarow
                        foreach (var item in dr.ItemArray)
                        {
                            if (item is DBNull)
                            {
                                // A DBNull value writes only the separator, which gives an empty
                                // unquoted field. An empty string gives a quoted "" field, so the
                                // two stay distinct in the output.
                                sb.Append(seperator);
                            }
                            else
                            {
                                // Escape the values when creating the file
                                string value = EscapeCsvItem(item);
                                sb.Append(value + seperator);
                            }
                        }

                        sb.Remove(--sb.Length, 0);
                        sw.WriteLine(sb);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError($"{nameof(WriteToCsvFile)}");
            }
        }

        /// <summary>
        /// Doubles embedded quotes and wraps the value in quotes, so He said "hi" becomes "He said
        /// ""hi""". ToString formats numbers and dates with the current culture.
        /// </summary>
        private static string EscapeCsvItem(object item)
        {
            string str = item.ToString();
            str = str.Replace("\"", "\"\"");
            return $"\"{str}\"";
        }

        public static void AddColumnIfNotExists(this DataTable dataTable, string name, Type type, bool allowDbNull = true)
        {
            // The string indexer of the column collection returns null for an absent name, so an
            // existing column keeps its type and nullability.
            if (dataTable.Columns[name] == null)
            {
                dataTable.Columns.Add(name, type).AllowDBNull = allowDbNull;
            }
        }

        /// <summary>
        /// Escapes a value for use inside a quoted LIKE pattern in DataColumn expressions. Bracket
        /// and wildcard characters are wrapped in brackets, and single quotes are doubled. For
        /// example, 50%'s becomes 50[%]''s. The caller still adds the surrounding quotes and any
        /// wildcards.
        /// </summary>
        public static string EscapeLikeValue(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                switch (c)
                {
                    case ']':
                    case '[':
                    case '%':
                    case '*':
                        sb.Append("[").Append(c).Append("]");
                        break;
                    case '\'':
                        sb.Append("''");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds any columns of t2 that t1 lacks, with t2's type and nullability, and then appends a
        /// copy of every t2 row. Columns that only t1 has get their default values in the appended
        /// rows.
        /// </summary>
        public static void AppendData(this DataTable t1, DataTable t2)
        {
            foreach (System.Data.DataColumn c in t2.Columns)
            {
                if (!t1.Columns.Contains(c.ColumnName))
                {
                    t1.Columns.Add(c.ColumnName, c.DataType).AllowDBNull = c.AllowDBNull;
                }
            }
            foreach (System.Data.DataRow r in t2.Rows)
            {
                DataRow dr = t1.NewRow();
                try
                {
                    for (int i = 0; i <= t2.Columns.Count - 1; i++)
                    {
                        try
                        {
                            // r.Table is t2. The value is copied by column name because the same
                            // column can sit at a different ordinal in t1.
                            string colName = r.Table.Columns[i].ColumnName;
                            // A cell that cannot be stored is logged, for example on a type
                            // mismatch with an existing t1 column, and the row keeps its other
                            // values.
                            dr[colName] = r[i];
                        }
                        catch (Exception ex)
                        {
                            ex.LogExceptionWarn("inner loop -> Failed to add row to merged table.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.LogExceptionWarn("Failed to add row to merged table.");
                }
                // The row is added even when some cells failed. A constraint error raised here is
                // not caught.
                t1.Rows.Add(dr);
            }
        }
    }
}

/*
 * An ordered list of table fields with bulk fix-ups and lookups. SetColIndexes numbers the fields
 * by their position in the list, and the Fix methods change special field ids in place.
 * GetByNamedRange reverses WidgetTableField.NamedRange by trying the pivot patterns first and then
 * the column pattern.
 */
using System.Collections.Generic;
using System.Linq;
using Talvezo.DotNet.Infra.Constants;
using Talvezo.DotNet.Utils.Extensions;
using SyncInterfaces.Interfaces;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Hashing;
using Talvezo.DotNet.Utils.Date;

namespace AddinInterfaces.Models
{
    public class WidgetTableFields : List<WidgetTableField>, ISafeJsonValues
    {
        public WidgetTableFields()
        {

        }

        public WidgetTableFields(IEnumerable<WidgetTableField> other) : base(other)
        {

        }

        public void DoDecode()
        {
            foreach (var field in this)
            {
                field.DoDecode();
            }
        }

        public void SetColIndexes()
        {
            // Numbering starts at 1 and follows list order, so after a reorder this must be called
            // again.
            var fieldIndex = 1;
            foreach (var field in this)
            {
                field.ColumnIndex = fieldIndex;
                fieldIndex++;
            }
        }

        public WidgetTableField GetByFormattedName(string formattedName)
        {
            // DisplayFormat is computed for each field in turn, and the first match wins.
            return this.FirstOrDefault(a => a.DisplayFormat == formattedName);
        }

        public void FixDRValueField()
        {
            var valueField = this.FirstOrDefault(a => a.Field == WidgetSchema.DR_VALUES_ID);

            if (valueField != null)
            {
                valueField.Field = WidgetSchema.DR_ADDIN_FIELD_ID;
            }
        }

        public void FixSqlCalculatedField()
        {
            foreach (var field in this)
            {
                // Ids of -10 or below move to the top of the int range, so -10 becomes 2147483637.
                // The result is positive, so a second call leaves these fields alone.
                if (field.Field <= -10)
                {
                    field.Field = int.MaxValue + field.Field;
                    field.IsSqlQueryCalcField = true;
                }
            }
        }

        /// <summary>
        /// Copies the id, axis type, format, sorting and type from one axis onto another; the
        /// target's other members stay as they were.
        /// </summary>
        private void Fill(Axis sourceAxis, Axis targetAxis)
        {
            targetAxis.Id = sourceAxis.Id;
            targetAxis.AxisType = sourceAxis.AxisType;
            targetAxis.__Format = sourceAxis.__Format;
            targetAxis.Sorting = sourceAxis.Sorting;
            targetAxis.Type = sourceAxis.Type;
        }

        public IEnumerable<WidgetTableField> GetPivotFields()
        {
            return this.Where(a => a.IsPivot);
        }

        public WidgetTableField GetNonPivotById(int id)
        {
            return this.FirstOrDefault(a => a.IsPivot == false && a.Field == id);
        }

        public WidgetTableField GetByNamedRange(string range)
        {
            // A non-date pivot name is matched on the field id and the hash of the field's Value
            // text. If that pattern does not match, the date pattern is tried instead, matching on
            // the field id and the Excel date of ValueTs.
            var nonDateMatchGroups = RegexUtils.ThreeGroupMatchString(range, WidgetTableConstants.FIELD_PIVOT_ID_NON_DATE_REG_EX);
            if (nonDateMatchGroups != null)
            {
                foreach (var pivotField in GetPivotFields())
                {
                    if (pivotField.Field == nonDateMatchGroups.Item2 &&
                        pivotField.Value.ToString().Hash() == nonDateMatchGroups.Item3)
                    {
                        return pivotField;
                    }
                }
            }
            else
            {
                var dateMatchGroups = RegexUtils.ThreeGroupMatchInt(range, WidgetTableConstants.FIELD_PIVOT_ID_DATE_REG_EX);
                if (dateMatchGroups != null)
                {
                    foreach (var pivotField in GetPivotFields())
                    {
                        if (pivotField.Field == dateMatchGroups.Item2 &&
                            pivotField.ValueTsAsExcelDate == dateMatchGroups.Item3)
                        {
                            return pivotField;
                        }
                    }
                }
            }

            // This point is also reached when a pivot pattern matched but no field fit. The column
            // pattern then decides, and a failed match gives null.
            var matchGroups = RegexUtils.TwoGroupMatchInt(range, WidgetTableConstants.FIELD_COL_REG_EX);
            if (matchGroups != null)
            {
                return GetNonPivotById(matchGroups.Item2);
            }

            return null;
        }
    }
}

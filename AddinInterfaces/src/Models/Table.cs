/*
 * Table field configuration is stored per widget. TableConfigStorages holds one TableConfigStorage
 * per widget key, each with its list of TableFieldStorage entries. AddOrUpdate either adds a new
 * config or replaces the fields of the existing one in place.
 */
using System.Collections.Generic;
using System.Linq;
using SyncInterfaces.Interfaces;
using Talvezo.DotNet.Utils.Extensions;

namespace AddinInterfaces.Models
{
    public class TableFieldsStorage : List<TableFieldStorage>
    {
        public TableFieldsStorage() { }
        public TableFieldsStorage(IEnumerable<TableFieldStorage> tables) : base(tables) { }
    }

    public class TableConfigStorage
    {
        public string WidgetKey { get; set; }
        public TableFieldsStorage Fields { get; set; }
    }

    public class TableFieldStorage
    {
        public string FormattedName { get; set; }
        public string AxisType { get; set; }
        public string ValuesFormat { get; set; }
        public bool IsPivot { get; set; }
        public string Value { get; set; }
        public string LabelFormat { get; set; }
        public int FieldId { get; set; }
        public string NamedRange { get; set; }
    }

    public class TableConfigStorages : List<TableConfigStorage>
    {
        public TableConfigStorage GetByKey(string key)
        {
            // Exact, case-sensitive key match; if a key is duplicated, the first entry wins.
            return this.FirstOrDefault(k => k.WidgetKey == key);
        }

        public void AddOrUpdate(TableConfigStorage tableConfigStorage)
        {
            if (tableConfigStorage == null)
                return;
            else
            {
                // An existing entry keeps its identity, and only its field list contents change,
                // so code holding that object sees the new fields.
                var old = GetByKey(tableConfigStorage.WidgetKey);
                if (old == null)
                    this.Add(tableConfigStorage);
                else
                {
                    // The fields are copied before Clear, so passing the same list as old.Fields
                    // doesn't empty it before it is read.
                    var fields = tableConfigStorage.Fields?.ToList();
                    old.Fields.Clear();
                    old.Fields.AddRange(fields);
                }
            }
        }
    }
}

/*
 * Data-contract models for template tables and their fields, read from JSON members named by
 * DataMember. After loading, DoDecode HTML-decodes the names and descriptions down through the
 * fields and their Sorting. InitTemplateFields then copies each table's Id into its fields'
 * TableId, which is not serialized. The lookup helpers find a table by name, or a field by id
 * across all tables.
 */
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Models;
using SyncInterfaces.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System;

namespace AddinInterfaces.Models
{
    [DataContract]
    public class TemplateTable : ISafeJsonValues
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "last_rescan")]
        public string LastRescanStr { get; set; }

        [DataMember(Name = "update_time")]
        public string UpdateTimeStr { get; set; }

        /// <summary>
        /// DateTime.Parse uses the current culture and throws when the string is null or can't be
        /// parsed.
        /// </summary>
        public DateTime LastUpdate => DateTime.Parse(UpdateTimeStr);

        public DateTime LastRescan => DateTime.Parse(LastRescanStr);

        [DataMember(Name = "fields")]
        public TemplateFields Fields { get; set; }

        public void DoDecode()
        {
            Name = Name.HtmlDecode();
            Fields?.ForEach(a => { a.DoDecode(); });
        }
    }

    [DataContract]
    public class TemplateTables : List<TemplateTable>, ISafeJsonValues
    {
        public TemplateTables() { }
        public TemplateTables(IEnumerable<TemplateTable> table) : base(table) { }

        public void DoDecode()
        {
            this.ForEach(a => { a.DoDecode(); });
        }

        public void InitTemplateFields()
        {
            this.ForEach(a =>
            {
                // Tables without a field list are skipped.
                if (a.Fields == null) return;

                foreach (var f in a.Fields)
                {
                    f.TableId = a.Id;
                }
            });
        }

        public TemplateTable GetByName(string name)
        {
            return this.FirstOrDefault(a => a.Name == name);
        }

        public TemplateField GetFieldById(int id)
        {
            // Tables are searched in order, so the first table holding the id wins. GetById runs
            // twice on that table, and null is returned when no table has the field.
            return this.FirstOrDefault(k => !k.Fields.IsNullOrEmpty() && k.Fields.GetById(id) != null)?.Fields.GetById(id);
        }
    }

    [DataContract]
    public class TemplateField : ISafeJsonValues
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "is_calculated")]
        public bool IsCalculated { get; set; }

        [DataMember(Name = "is_hidden")]
        public bool IsHidden { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "format")]
        public string Format { get; set; }

        [DataMember(Name = "sorting")]
        public Sorting Sorting { get; set; }

        /// <summary>
        /// Not a DataMember, so it stays 0 until InitTemplateFields sets it.
        /// </summary>
        public int TableId { get; set; }

        public void DoDecode()
        {
            Description = Description.HtmlDecode();
            Name = Name.HtmlDecode();

            Sorting?.DoDecode();
        }
    }

    [DataContract]
    public class TemplateFields : List<TemplateField>
    {
        /// <summary>
        /// Returns the first field with the id, or null if there is none.
        /// </summary>
        public TemplateField GetById(int id) => this.FirstOrDefault(b => b.Id == id);
    }
}

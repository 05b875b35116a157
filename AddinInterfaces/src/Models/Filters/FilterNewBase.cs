/*
 * Base for table-bound filters that carry their own serialized "id". They are built either from a
 * template field or from stored filter values. Both constructors copy the id into __Field and id
 * so Id, Signature and field lookups agree. The table id is fixed at construction.
 * KeyForFilterFunction is the id as text, and decoding extends to each field.
 */
using static Talvezo.DotNet.Models.Filters.FilterStorage;
using Talvezo.DotNet.Utils.Extensions;
using System;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Filters
{
    public abstract class FilterNewBase : FilterBase
    {
        [DataMember(Name = "id")]
        public int id { get; set; }
        public override int Id => id;
        /// <summary>
        /// Readonly and set only by the constructors; TableId overrides the settable base property
        /// with this value.
        /// </summary>
        protected readonly int _tableId;
        public override int TableId => _tableId;

        protected FilterNewBase()
        {
        }

        protected FilterNewBase(TemplateField templateField, bool listOnly)
        {
            __Field = id = templateField.Id;
            Name = templateField.Name;
            _tableId = templateField.TableId;
            Type = templateField.Type;
            // Converts the template field's format tokens to a .NET format for showing date
            // values.
            DisplayDateFormat = DateFormatTokens.ToDotNet(templateField.Format);
            IsNewListOnly = listOnly;
        }
        
        protected FilterNewBase(FiltersStorageValues storageValues)
        {
            __Field = id = storageValues.Id;
            Name = storageValues.Name;
            // The stored table id is converted with ToIntOrZero rather than copied as is.
            _tableId = storageValues.TableId.ToIntOrZero();
            Type = storageValues.Type;
            IsNewListOnly = storageValues.ListOnly;
        }

        public override string KeyForFilterFunction => Id.ToString();
        public override bool IsGlobal => false;

        public override void DoDecode()
        {
            base.DoDecode();

            // Field decoding runs only when Fields is present, after the base has decoded Name and
            // sorting.
            Fields?.ForEach(f => f.DoDecode());
        }
    }
}

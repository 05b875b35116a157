/*
 * A list of report library entries with helpers to collect valid ids and look one up by id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models.ReportLibrary
{
    [DataContract]
    public class ReportLibraryModels : List<ReportLibraryModel>
    {
        public ReportLibraryModels(IEnumerable<ReportLibraryModel> collection) : base(collection)
        {
        }

        public ReportLibraryModels()
        {
        }

        /// <summary>
        /// Keeps only ids that are present and positive, in list order with duplicates kept: ids
        /// null, 0, 5, 5 give [5, 5].
        /// </summary>
        public List<int> AllIds => this.Where(b => b.Id.HasValue && b.Id > 0).Select(a => a.Id!.Value).ToList();

        /// <summary>
        /// Returns the first match or null; an entry whose Id is null never matches.
        /// </summary>
        public ReportLibraryModel GetById(int id) => this.FirstOrDefault(a => a.Id == id);
    }
}

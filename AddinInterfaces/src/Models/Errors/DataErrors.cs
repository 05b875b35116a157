using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


namespace AddinInterfaces.Models.Errors
{
    /// <summary>
    /// An error record for one data problem. TicketId numbers each instance in creation order from
    /// the static _ticket counter and is never reassigned, so it tells apart errors that share the
    /// same Key.
    /// </summary>
    public class DataError
    {
        public int TicketId { get; }
        static int _ticket = 0;

        public string Id { get; set; }
        public DataErrorType DataErrorType { get; set; }
        public string Address { get; set; }
        public string Sheet { get; set; }
        public string File { get; set; }
        public string Subject { get; set; }
        public IDataErrorResolver Resolver { get; set; }
        public DataErrorSource ErrorSource { get; set; }
        public DataErrorSeverity Severity { get; set; } = DataErrorSeverity.error;
        public MultiParamResultHttp MultiParamResultHttp { get; set; } = new MultiParamResultHttp();
        public DateTime Time { get; set; } = DateTime.UtcNow;

        public DataError()
        {
            TicketId = _ticket++;
        }

        /// <summary>
        /// Errors built here keep their message in the supplied MultiParamResultHttp. Sheet and
        /// Address stay null, so Location falls back to the address rule and comes out empty.
        /// </summary>
        public DataError(DataErrorType type, string file, string id, MultiParamResultHttp multiParamResultHttp, string customError = null)
        {
            DataErrorType = type;
            MultiParamResultHttp = multiParamResultHttp;
            File = file;
            Id = id;
            _customError = customError;
            TicketId = _ticket++;
            // ErrorSource is derived from the type only in the typed constructors. The
            // parameterless constructor leaves it at the enum default.
            ErrorSource = DataErrorHelpers.ToDataErrorSource(type);
        }

        public DataError(DataErrorType type, string file, string id, string sheet = null, string address = null, string customError = null)
        {
            DataErrorType = type;
            File = file;
            Id = id;
            Sheet = sheet;
            Address = address;
            _customError = customError;
            TicketId = _ticket++;
            ErrorSource = DataErrorHelpers.ToDataErrorSource(type);
        }

        /// <summary>
        /// DataErrors uses this as its dictionary key. Two errors with the same type, file, id,
        /// sheet and address therefore map to one entry, and TicketId and Time do not count. Null
        /// parts become empty text, as in "general_a.xlsx_7__".
        /// </summary>
        public string Key => $"{DataErrorType}_{File}_{Id}_{Sheet}_{Address}";

        public string Location
        {
            get
            {
                if (!Sheet.IsNullOrWhiteSpace() && !Address.IsNullOrWhiteSpace())
                {
                    return Sheet + "!" + Address;
                }
                if (!Sheet.IsNullOrWhiteSpace())
                {
                    return Sheet;
                }
                // Without a sheet, a leading bracketed prefix is removed from the address. The
                // match is greedy, so it runs to the last ']': "[Book]A1" gives "A1". A null
                // address gives "".
                return Regex.Replace(Address.GetValueOrEmpty(), @"^\[(.*)\]", "");
            }
        }

        public string ErrorInfo
        {
            get
            {
                // A custom message always wins over the HTTP error text, even when it is empty.
                if (_customError != null)
                {
                    return _customError;
                }
                return MultiParamResultHttp.ErrorMsgHttp;
            }
        }

        protected string _customError;

        // Prefix for links to-DR support website.
        private static readonly string SUPPORT_DOMAIN = "https://support.example";
        /// <summary>
        /// The prefix ends in '#', so each help entry below is an anchor inside one article. The
        /// nested-functions entry is a separate article path on the same domain instead.
        /// </summary>
        private static readonly string SUPPORT_KB_PREFIX = "/hc/en-us/articles/5227822310161#";

        private static readonly string SUPPORT_ERROR_1904_DATE_SYSTEM = SUPPORT_KB_PREFIX + "1904-date-system";
        private static readonly string SUPPORT_KB_FIELD_DOES_NOT_EXISTS = SUPPORT_KB_PREFIX + "field-does-not-exist";
        private static readonly string SUPPORT_KB_EXCEL_ERROR = SUPPORT_KB_PREFIX + "excel-error";
        private static readonly string SUPPORT_KB_FUNCTION_SYNTAX_ERROR = SUPPORT_KB_PREFIX + "function-syntax-error";
        private static readonly string SUPPORT_KB_MISSING_FUNCTION_TABLE = SUPPORT_KB_PREFIX + "missing-function--table";
        private static readonly string SUPPORT_KB_PROTECTED_WORKBOOK = SUPPORT_KB_PREFIX + "protected-workbook";
        private static readonly string SUPPORT_KB_LOTUS_COMPATIBILITY = SUPPORT_KB_PREFIX + "lotus-compatibility";
        private static readonly string SUPPORT_KB_FILTER_ERROR = SUPPORT_KB_PREFIX + "filter-error";
        private static readonly string SUPPORT_KB_CIRCULAR_REFERENCE = SUPPORT_KB_PREFIX + "circular-reference";
        private static readonly string SUPPORT_KB_DUPLICATE_NAME = SUPPORT_KB_PREFIX + "duplicated-name";
        private static readonly string SUPPORT_KB_EMPTY_INVALID_CELL_REF = SUPPORT_KB_PREFIX + "empty-cells---invalid-cell-reference";
        private static readonly string SUPPORT_KB_SERVER_ERROR = SUPPORT_KB_PREFIX + "server-error";
        private static readonly string SUPPORT_KB_NESTED_DR_FUNCTIONS = "/hc/en-us/articles/14554692234908-Avergae-and-Count-uniqe-function-with-DR-Include-in-formula";

        private static readonly Dictionary<DataErrorType, string> ErrorHelpUrls = new Dictionary<DataErrorType, string>();

        static DataError()
        {
            // Dictionary.Add throws on a repeated key, so listing a type twice makes this type
            // initializer fail and every later use of DataError fail with it.
            InitHelpUrLs();
        }

        private static void InitHelpUrLs()
        {
            ErrorHelpUrls.Add(DataErrorType.date1904, SUPPORT_ERROR_1904_DATE_SYSTEM);
            ErrorHelpUrls.Add(DataErrorType.invalidOrEmptyCell, SUPPORT_KB_EMPTY_INVALID_CELL_REF);
            ErrorHelpUrls.Add(DataErrorType.invalidFunction, SUPPORT_KB_FUNCTION_SYNTAX_ERROR);
            ErrorHelpUrls.Add(DataErrorType.missingFunction, SUPPORT_KB_MISSING_FUNCTION_TABLE);
            ErrorHelpUrls.Add(DataErrorType.circularReference, SUPPORT_KB_CIRCULAR_REFERENCE);
            ErrorHelpUrls.Add(DataErrorType.excelError, SUPPORT_KB_EXCEL_ERROR);
            ErrorHelpUrls.Add(DataErrorType.filter, SUPPORT_KB_FILTER_ERROR);
            ErrorHelpUrls.Add(DataErrorType.protectedWorkbook, SUPPORT_KB_PROTECTED_WORKBOOK);
            ErrorHelpUrls.Add(DataErrorType.lotusCompatibility, SUPPORT_KB_LOTUS_COMPATIBILITY);
            ErrorHelpUrls.Add(DataErrorType.queryData, SUPPORT_KB_FIELD_DOES_NOT_EXISTS);
            ErrorHelpUrls.Add(DataErrorType.duplicateNamedRanges, SUPPORT_KB_DUPLICATE_NAME);
            ErrorHelpUrls.Add(DataErrorType.general, SUPPORT_KB_SERVER_ERROR);
            ErrorHelpUrls.Add(DataErrorType.function, SUPPORT_KB_SERVER_ERROR);
            ErrorHelpUrls.Add(DataErrorType.functionDeleted, SUPPORT_KB_SERVER_ERROR);
            ErrorHelpUrls.Add(DataErrorType.schemaUnavailable, SUPPORT_KB_SERVER_ERROR);
            ErrorHelpUrls.Add(DataErrorType.functionCurrencyMissing, SUPPORT_KB_SERVER_ERROR);
            ErrorHelpUrls.Add(DataErrorType.metricCatalog, SUPPORT_KB_SERVER_ERROR);
            ErrorHelpUrls.Add(DataErrorType.table, SUPPORT_KB_SERVER_ERROR);
            ErrorHelpUrls.Add(DataErrorType.drilldown, SUPPORT_KB_SERVER_ERROR);
            ErrorHelpUrls.Add(DataErrorType.nestedDrFunctions, SUPPORT_KB_NESTED_DR_FUNCTIONS);
        }

        public string ErrorHelpUrl
        {
            get
            {
                // A type with no entry, or one mapped to null, yields just the support domain.
                var id = ErrorHelpUrls.ContainsKey(DataErrorType) ? ErrorHelpUrls[DataErrorType] ?? "" : string.Empty;
                return SUPPORT_DOMAIN + id;
            }
        }


        public override string ToString()
        {

            var sb = new StringBuilder(128);
            sb.AppendLine("Type:");
            sb.AppendLine(DataErrorType.ToString());
            sb.AppendLine();
            if (!Id.IsNullOrWhiteSpace())
            {
                sb.AppendLine("Id:");
                sb.AppendLine(Id);
                sb.AppendLine();
            }
            if (!Location.IsNullOrWhiteSpace())
            {
                sb.AppendLine("Location:");
                sb.AppendLine(Location);
                sb.AppendLine();
            }
            sb.AppendLine("Time:");
            sb.AppendLine(Time.ToString("G"));
            sb.AppendLine();
            if (!MultiParamResultHttp.Url.IsNullOrWhiteSpace())
            {
                sb.AppendLine("Msg:");
                sb.AppendLine(MultiParamResultHttp.ErrorMsgHttp);
                sb.AppendLine();
            }
            if (!MultiParamResultHttp.Url.IsNullOrWhiteSpace())
            {
                sb.AppendLine("Url:");
                sb.AppendLine(MultiParamResultHttp.Url);
                sb.AppendLine();
            }
            if (!MultiParamResultHttp.Payload.IsNullOrWhiteSpace())
            {
                sb.AppendLine("Payload:");
                sb.AppendLine(MultiParamResultHttp.Payload);
            }
            if (Resolver != null)
            {
                sb.AppendLine("Description:");
                sb.AppendLine(Resolver.HelpString(this));
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Errors keyed by DataError.Key. Every constructor adds entries by key, so an input holding
    /// repeats of one Key cannot produce two entries.
    /// </summary>
    public class DataErrors : Dictionary<string, DataError>
    {
        public DataErrors()
        {
        }

        public DataErrors(DataError dataError)
        {
            this.AddIfNotExists(dataError.Key, dataError);
        }

        public DataErrors(IEnumerable<DataError> dataErrors)
        {
            foreach (var dataError in dataErrors)
            {
                this.AddIfNotExists(dataError.Key, dataError);
            }
        }


        public DataErrors(DataErrors dataErrors)
        {
            foreach (var key in dataErrors.Keys)
            {
                this.AddIfNotExists(key, dataErrors[key]);
            }
        }

        public void TryRemoveByTicketId(int ticket)
        {
            // The matches are copied with ToList first, because removing from a Dictionary while
            // enumerating it throws InvalidOperationException. When nothing matches, the call does
            // nothing.
            foreach (var kvp in this.Where(kvp => kvp.Value.TicketId == ticket).ToList())
            {
                Remove(kvp.Key);
            }
        }

        public void TryRemoveByType(DataErrorType type)
        {
            foreach (var kvp in this.Where(kvp => kvp.Value.DataErrorType == type).ToList())
            {
                Remove(kvp.Key);
            }
        }

        public void TryRemoveBySource(DataErrorSource type)
        {
            foreach (var kvp in this.Where(kvp => kvp.Value.ErrorSource == type).ToList())
            {
                Remove(kvp.Key);
            }
        }

        public void TryRemoveBySeverity(DataErrorSeverity severity)
        {
            foreach (var kvp in this.Where(kvp => kvp.Value.Severity == severity).ToList())
            {
                Remove(kvp.Key);
            }
        }


        /// <summary>
        /// This matches TicketId, not the string Id, and returns null when no error has that
        /// TicketId.
        /// </summary>
        public DataError GetById(int id)
        {
            return Values.FirstOrDefault(a => (a.TicketId == id));
        }

        public DataErrors GetByType(DataErrorType type)
        {
            // The result holds the same DataError instances, so changing one of them also changes
            // it here.
            var res = new DataErrors();
            foreach (var de in Values.Where(a => (a.DataErrorType == type)))
            {
                res.AddIfNotExists(de.Key, de);
            }
            return res;
        }

        public DataErrors GetByManyTypes(IEnumerable<DataErrorType> types)
        {
            var res = new DataErrors();
            // types is enumerated once per stored error. Pass a materialised collection, not a
            // lazy or one-shot sequence.
            foreach (var de in Values.Where(a => types.Contains(a.DataErrorType)))
            {
                res.AddIfNotExists(de.Key, de);
            }
            return res;
        }


        public DataErrors GetBySource(DataErrorSource type)
        {
            return new DataErrors(Values.Where(a => (a.ErrorSource == type)).ToList());
        }

        public DataErrors GetBySeverity(DataErrorSeverity severity)
        {
            return new DataErrors(Values.Where(a => (a.Severity == severity)).ToList());

        }
    }

    public class FileDataErrors : Dictionary<string, DataErrors>
    {
        public FileDataErrors()
        {
        }
    }
}

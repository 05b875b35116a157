/*
 * Bundles the inputs for publishing a selected range as a widget: the selection and sheet, the
 * widget name and target dashboard, display flags, and upload ordering state.
 */
using AddinInterfaces.Models.Connect;
using ExcelExtensions;

namespace AddinInterfaces.Models
{
    public class PublishRangeParams
    {
        /// <summary>
        /// Default progress texts; each one stays in use unless a caller assigns its own text to
        /// the matching property.
        /// </summary>
        private const string BeginOperationDefaultText = "CreatingDashboardText";
        private const string GenerateLinkDefaultText = "GeneratePPLink";
        private const string UploadingFileDefaultText = "UploadingFile";

        public string BeginOperationText { get; set; } = BeginOperationDefaultText;

        public string GenerateLinkText { get; set; } = GenerateLinkDefaultText;

        public string UploadingFileText { get; set; } = UploadingFileDefaultText;

        public FileBoxParams NewFileBoxParams { get; set; }

        public ISelectedObject SelectedObject { get; set; }

        public string SheetName { get; set; }

        public string WidgetName { get; set; }

        public int? DashboardId { get; set; }

        public bool ShowCopyMessage { get; set; }

        public bool IsTableWidget { get; set; }

        public bool ShowErrorsToTheUser { get; set; }

        public bool UploadAlreadySucceeded { get; set; }

        public bool? UploadBeforeWidget { get; set; }
    }
}

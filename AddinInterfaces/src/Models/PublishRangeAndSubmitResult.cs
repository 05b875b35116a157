/*
 * Carries the outcome of publishing and submitting a range: the widget, whether one was created
 * and its id, and the failure reason, message and code.
 */
namespace AddinInterfaces.Models
{
    public class PublishRangeAndSubmitResult
    {
        public PublishItemWidget Widget { get; set; }

        public SubmitFailureReason FailureReason { get; set; }

        public string FailureMessage { get; set; }

        public string FailureCode { get; set; }

        public bool WidgetCreated { get; set; }

        public int? CreatedWidgetId { get; set; }
    }
}

namespace AddinInterfaces.Models.Widgets
{
    /// <summary>
    /// Outcome of inserting a metric formula into a workbook. Carries the placed widget and its identity
    /// token on success, or a typed refusal reason with a user-facing message when the insert didn't
    /// happen — so UI callers can report failures without depending on Excel or the server.
    /// </summary>
    public sealed class MetricInsertResult
    {
        /// <summary>
        /// Private, so every instance goes through Inserted or Refused and Success stays consistent
        /// with Refusal.
        /// </summary>
        private MetricInsertResult(Widget widget, string token, MetricInsertRefusal refusal, string message, string numberFormat = null)
        {
            Widget = widget;
            Token = token;
            Refusal = refusal;
            Message = message;
            NumberFormat = numberFormat;
        }

        public Widget Widget { get; }
        public string Token { get; }
        public MetricInsertRefusal Refusal { get; }
        public string Message { get; }
        /// <summary>Preferred display number format for the metric's value, when the server supplied one; null otherwise.</summary>
        public string NumberFormat { get; }

        /// <summary>True when the metric was inserted; false when it was refused (gate off, not found, name taken, ...).</summary>
        public bool Success => Refusal == MetricInsertRefusal.None;

        public static MetricInsertResult Inserted(Widget widget, string token, string numberFormat = null)
        {
            return new MetricInsertResult(widget, token, MetricInsertRefusal.None, null, numberFormat);
        }

        /// <summary>
        /// token and metricName are used only to build the message; a null metricName gives the
        /// wording "This metric".
        /// </summary>
        public static MetricInsertResult Refused(MetricInsertRefusal refusal, string token = null, string metricName = null)
        {
            return new MetricInsertResult(null, token, refusal, MessageFor(refusal, token, metricName));
        }

        private static string MessageFor(MetricInsertRefusal refusal, string token, string metricName)
        {
            var subject = string.IsNullOrWhiteSpace(metricName) ? "This metric" : $"Metric '{metricName}'";
            switch (refusal)
            {
                case MetricInsertRefusal.MetricsDisabled:
                    return "Metrics in Excel are not enabled for this account.";
                case MetricInsertRefusal.CatalogUnavailable:
                    return "Couldn't load the metric from Talvezo. Check your connection and try again.";
                case MetricInsertRefusal.NotFound:
                    return "This metric was not found. It may have been deleted, or you may not have access to it.";
                case MetricInsertRefusal.InvalidName:
                    return $"{subject} has no name that can be used in a formula. Rename it in Talvezo and try again.";
                case MetricInsertRefusal.NameTaken:
                    // The token is the Excel name that was tried, which can differ from the
                    // display name, e.g. "Net Sales" becomes Net_Sales.
                    return $"{subject} can't be added: the name '{token}' is already used in this workbook by a function, another metric or an Excel name. Rename the metric in Talvezo, or remove the existing name, and try again.";
                case MetricInsertRefusal.WriteRejected:
                    return $"Excel didn't accept the name '{token}'. Try again, or rename the metric in Talvezo.";
                default:
                    // For None or any unlisted refusal the message is null, so callers must handle
                    // a refusal with no text.
                    return null;
            }
        }
    }
}

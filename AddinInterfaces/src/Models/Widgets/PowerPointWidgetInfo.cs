/*
 * Extends WidgetExternalInfo with a widget id, link, insights flag and title, each tagged with a
 * DataMember name such as "widgetId"; the id and the flag are nullable.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Widgets
{
    public class PowerPointWidgetInfo : WidgetExternalInfo
    {
        [DataMember(Name = "widgetId")]
        public int? WidgetId { get; set; }
        
        [DataMember(Name = "link")]
        public string WidgetLink { get; set; }
        
        [DataMember(Name = "isWithInsights")]
        public bool? IsWithInsights { get; set; }
        
        [DataMember(Name = "title")]
        public string Title { get; set; }
    }
}

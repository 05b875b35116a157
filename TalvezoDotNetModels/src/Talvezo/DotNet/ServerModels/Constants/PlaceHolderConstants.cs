/*
 * Text, font family and sizes for a missing-image placeholder; the {0} in the error text is a
 * string.Format slot for the widget.
 */
namespace Talvezo.DotNet.ServerModels.Constants
{
    public static class PlaceHolderConstants
    {
        public const string PptNoImageFoundError = "No image found for widget {0}";
        public const string PptNoImageFontFamilyName = "Tahoma";
        public const int PptNoImageFontSize = 14;

        public const int FontHeight = 23;
    } 
}

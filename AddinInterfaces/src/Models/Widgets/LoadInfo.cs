/*
 * Holds one flag telling whether a widget loaded successfully.
 */
using Talvezo.DotNet.Utils.Extensions;

namespace AddinInterfaces.Models.Widgets
{
    public class LoadInfo
    {
        public bool Success { get; set; }
    }
}

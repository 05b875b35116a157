/*
 * Parses an HTML-style color string with ColorTranslator.FromHtml. When the string is null it
 * returns the given default; when parsing throws, it logs a warning through LogExceptionWarn and
 * also returns the default.
 */
using Talvezo.DotNet.Utils.Interface;
using System;
using System.Drawing;

namespace Talvezo.DotNet.Utils
{
    public class DrawingUtils : IDrawingUtils
    {

        public Color GetColor(string hexColor, Color defaultColor)
        {
            try
            {
                if (hexColor == null)
                {
                    return defaultColor;
                }
                else
                {
                    return ColorTranslator.FromHtml(hexColor);
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn($"{nameof(GetColor)}: {hexColor} failed, returning default color: {defaultColor}");
                return defaultColor;
            }


        }
    }
}

/*
 * Wraps Windows Forms clipboard text access so that failures are logged instead of thrown, and a
 * failed read returns an empty string.
 */
using Talvezo.DotNet.Utils;
using System;

namespace Talvezo.DotNet.WinUtils
{
    public static class ClipboardUtils
    {
        public static void TrySetText(string text)
        {
            try
            {
                System.Windows.Forms.Clipboard.SetText(text);
            }
            catch (Exception ex)
            {
                // The logged message includes the full text that was being set.
                ex.LogExceptionError($"{nameof(TrySetText)} - {nameof(text)} = {text}");
            }
        }

        public static string TryGetText()
        {
            try
            {
                return System.Windows.Forms.Clipboard.GetText();
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryGetText));
                // A failed read looks the same to callers as an empty clipboard.
                return string.Empty;
            }
        }
    }
}

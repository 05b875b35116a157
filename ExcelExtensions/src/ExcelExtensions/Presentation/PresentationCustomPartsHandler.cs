/*
 * Stores and loads typed values in a PowerPoint presentation as custom XML parts. TrySetCustomPart
 * serializes a value to JSON, removes a part starting with the same root tag, and adds a new part
 * with the JSON inside CDATA. GetCustomPart finds the first part with that root tag and
 * deserializes the element text. Failures are logged and turned into false, null or default(T)
 * instead of being thrown.
 */
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;
using ExcelExtensions.Interfaces;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using System;
using System.Text;
using Talvezo.DotNet.Utils.Logging;

#pragma warning disable 1591

namespace ExcelExtensions.Presentation
{
    public class PresentationCustomPartsHandler : IPresentationCustomPartsHandler
    {
        public void TryDeleteCustomPart(Microsoft.Office.Interop.PowerPoint.Presentation presentation, string startsWith)
        {
            try
            {
                // Only the first matching part is deleted; the loop stops right after, so the
                // collection is not enumerated further once it has changed.
                foreach (CustomXMLPart custPart in presentation.CustomXMLParts)
                {
                    if (custPart.XML.StartsWithNoCase(startsWith))
                    {
                        custPart.Delete();
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, nameof(TryDeleteCustomPart));
            }
        }

        /// <summary>
        /// Returns the first part whose XML passes the StartsWithNoCase test against startsWith, or
        /// null when none matches or the scan throws.
        /// </summary>
        public CustomXMLPart TryGetGlobalCustomPart(Microsoft.Office.Interop.PowerPoint.Presentation presentation, string startsWith)
        {
            try
            {
                foreach (CustomXMLPart custPart in presentation.CustomXMLParts)
                {
                    if (custPart.XML.StartsWithNoCase(startsWith))
                    {
                        return custPart;
                    }

                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, nameof(TryGetGlobalCustomPart));
            }
            return null;
        }

        public bool TrySetCustomPart<T>(Microsoft.Office.Interop.PowerPoint.Presentation presentation, string customPartName, T value)
        {
            string presentationName = "";
            try
            {
                presentationName = presentation.FullName;
                Talvezo.DotNet.Utils.Logging.LogHelper.Info($"TrySetCustomPart - type = {typeof(T).Name } -> {presentationName }");
                // A blank FullName returns false before anything is written; the info line above
                // still logs the attempt.
                if (presentationName.IsNullOrWhiteSpace())
                {
                    return false;
                }

                string json = JsonUtils.SerializeJsonOrToString(value, new JsonSerializerSettings());
                
                // Deleting first keeps one part per name, because reads return the first match.
                // The prefix is the open bracket, the name and the closing bracket, so only a part
                // with exactly this root name is removed.
                TryDeleteCustomPart(presentation, "<" + customPartName + ">");
                // For the name "Settings" this builds <Settings><![CDATA[json]]></Settings>;
                // Type.Missing leaves out the optional schema collection argument.
                StringBuilder sb = new StringBuilder();
                sb.Append("<" + customPartName + "><![CDATA[" + json + "]]></" + customPartName + ">");
                presentation.CustomXMLParts.Add(sb.ToString(), Type.Missing);
                return true;
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, $"TrySetCustomPart - type -> file={presentationName}");
                return false;
            }
        }

        public T GetCustomPart<T>(Microsoft.Office.Interop.PowerPoint.Presentation presentation, string customPartName)
        {
            T value = default(T);
            try
            {
                // Looks the part up by the same "<name>" prefix that TrySetCustomPart writes, so a
                // part written there is found here.
                CustomXMLPart custPart = TryGetGlobalCustomPart(presentation, "<" + customPartName + ">");
                if (custPart == null)
                {
                    return value;
                }

                // The element's Text is the CDATA content, which is the JSON string that
                // TrySetCustomPart stored.
                return JsonUtils.TryDeserialize<T>(custPart.SelectSingleNode("//" + customPartName).Text, new JsonSerializerSettings());
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, $"GetCustomPart - type = {typeof(T).Name }" );
            }
            return value;
        }
    }

}

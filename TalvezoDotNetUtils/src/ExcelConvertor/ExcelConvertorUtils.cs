/*
 * Converts an extracted Excel (OOXML) workbook between the Windows and Mac spellings of the DR
 * add-in's function names, and manages the workbook's binding to the DR Office.js (Flex)
 * web-extension add-in. Function conversion is done by ModifyAllFunction. It streams each
 * formula-bearing XML part through an XmlReader/XmlWriter pair and applies a static replacement
 * map in longest-key-first order to text inside chosen elements. The expected call order is
 * ExtractExcel (which records the archive's entry order), then ModifyAllFunction and
 * UpdateSavedPlatformInStorage on the extracted directory, then PackExcel with that order. The
 * detach, reattach and create methods find Flex `we:webextension` elements through
 * GetAllDrOfficeJsAddinElements. They toggle a `DRWIN-` prefix on the element's id, or write new
 * web extension parts and register them as text in `[Content_Types].xml` and `_rels/.rels`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Talvezo.DotNet.Utils.Compression;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Logging;

namespace Talvezo.DotNet.Utils.ExcelConvertor
{
    /// <summary>
    /// Every method is static and takes a path, either a packed workbook file or a directory
    /// produced by ExtractExcel; the only shared state is the static maps and constants below.
    /// </summary>
    public class ExcelConvertorUtils
    {
        /// <summary>
        /// Picks the replacement map in ModifyAllFunction and the marker swap in
        /// UpdateSavedPlatformInStorage. None makes ModifyAllFunction log an error and return
        /// false, and makes UpdateSavedPlatformInStorage rewrite the file unchanged and return
        /// false.
        /// </summary>
        public enum FunctionConversionType
        {
            None,
            WinToMac,
            MacToWin,
        }

        /// <summary>
        /// Windows and Mac spellings of the add-in prefix as they appear in formula text, e.g.
        /// `_xll.DR.SUM(` on Windows is `_xldudf_DR_SUM(` on Mac. The Mac prefix also identifies
        /// Flex bindings through their `we:customFunctionIds` text.
        /// </summary>
        public static string WIN_FUNCTION_PREFIX = @"_xll.DR.";
        public static string MAC_FUNCTION_PREFIX = @"_xldudf_DR_";

        /// <summary>
        /// These spellings only appear as Win-to-Mac keys. They are first folded into the `DR.`
        /// form, and the map then chains that form to the Mac prefix.
        /// </summary>
        public static string TALVEZO_FUNCTION_PREFIX = @"TALVEZO.";
        public static string DR_FUNCTION_PREFIX = @"DR.";
        /// <summary>
        /// Trace for `TALVEZO.GlobalFilter(`: the 14-char `.GlobalFilter(` key gives
        /// `TALVEZO.GLOBALFILTER(`, the 8-char `TALVEZO.` key gives `DR.GLOBALFILTER(`, and the
        /// 3-char `DR.` key gives `_xldudf_DR_GLOBALFILTER(`. The trailing `(` keeps
        /// `.GlobalFilter(` from matching inside `.GlobalFilterDate(`.
        /// </summary>
        public static string TALVEZO_GLOBALFILTER_PREFIX = @".GlobalFilter(";
        public static string DR_GLOBALFILTER_PREFIX = @".GLOBALFILTER(";
        public static string TALVEZO_GLOBALFILTERDATE_PREFIX = @".GlobalFilterDate(";
        public static string DR_GLOBALFILTERDATE_PREFIX = @".GLOBALFILTERDATE(";
        public static string TALVEZO_GLOBALFILTERNAME_PREFIX = @".GlobalFilterName(";
        public static string DR_GLOBALFILTERNAME_PREFIX = @".GLOBALFILTERNAME(";

        /// <summary>
        /// Matched verbatim in sharedStrings.xml, so a marker written as a `&lt;t&gt;` with
        /// attributes or other spacing is not found.
        /// </summary>
        public static string MAC_STRING_IN_STORAGE = "<t>mac</t>";
        public static string WIN_STRING_IN_STORAGE = "<t>windows</t>";

        // Web extension parts live under `xl/webextensions/webextensionN.xml`
        public const string WebExtensionsFolderName = "webextensions";
        /// <summary>
        /// Used as a `*webextension*` file-name wildcard and as a plain substring, so any file
        /// whose name contains it matches, e.g. `webextension1.xml.rels` as well as
        /// `webextension1.xml`. Files without `we:webextension` elements simply yield nothing.
        /// </summary>
        public const string WebExtensionsFileName = "webextension";
        // Office.js (Flex) add-in id
        public const string OfficeJsId = "wa200004835";
        /// <summary>
        /// Marks a detached binding: an id `{1A2B}` becomes `{DRWIN-1A2B}` and back again. The
        /// prefix is compared ignoring case.
        /// </summary>
        public const string SpecialNonOfficeJsPrefix = "DRWIN-";

        // Reference written into a newly created add-in binding
        private const string CreatedBindingReferenceId = OfficeJsId;
        /// <summary>
        /// The version, store and store type are fixed; only the reference id can be chosen,
        /// through the referenceId argument of ReattachConnectionToDrOfficeJsAddin.
        /// </summary>
        private const string CreatedBindingReferenceVersion = "2026.3.3.0";
        private const string CreatedBindingReferenceStore = "en-US";
        private const string CreatedBindingReferenceStoreType = "OMEX";

        /// <summary>
        /// Content types and relationship type registered as raw XML text when
        /// CreateDrOfficeJsAddinBinding adds a binding.
        /// </summary>
        private const string WebExtensionContentType = "application/vnd.ms-office.webextension+xml";
        private const string WebExtensionTaskPanesContentType = "application/vnd.ms-office.webextensiontaskpanes+xml";
        private const string WebExtensionTaskPanesRelationshipType =
            "http://schemas.microsoft.com/office/2011/relationships/webextensiontaskpanes";

        // Windows spells metric time frame functions with a dotted stem, Mac with an underscored one
        private const string MetricWinStem = "METRIC.";
        private const string MetricMacStem = "METRIC_";

        /// <summary>
        /// Expects an id with its braces already stripped. XmlElement.GetAttribute returns an empty
        /// string for a missing attribute, so callers pass at worst an empty id, which never counts
        /// as detached.
        /// </summary>
        private static bool IsDetachedContainerId(string containerId)
        {
            return containerId.StartsWith(
                SpecialNonOfficeJsPrefix,
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Expression-bodied, so each access allocates a new array; only the two map builders read
        /// it.
        /// </summary>
        private static string[] MetricTimeFrameVerbs => new[]
        {
            "MTD", "QTD", "YTD", "MTG", "QTG", "YTG", "ROLLINGMONTHS",
        };

        /// <summary>
        /// The result is applied longest key first, and each key runs on the output of the ones
        /// before it. `TALVEZO.SUM(` (9-char key) becomes `DR.SUM(`, then the 3-char `DR.` key
        /// turns it into `_xldudf_DR_SUM(`. Entries can therefore chain.
        /// </summary>
        private static Dictionary<string, string> BuildWinToMacMap()
        {
            // The collection initializer uses Add, which throws on a duplicate key, so these six
            // keys must stay distinct.
            var map = new Dictionary<string, string>
            {
                { TALVEZO_FUNCTION_PREFIX, DR_FUNCTION_PREFIX },
                { TALVEZO_GLOBALFILTER_PREFIX, DR_GLOBALFILTER_PREFIX },
                { TALVEZO_GLOBALFILTERDATE_PREFIX, DR_GLOBALFILTERDATE_PREFIX },
                { TALVEZO_GLOBALFILTERNAME_PREFIX, DR_GLOBALFILTERNAME_PREFIX },
                { WIN_FUNCTION_PREFIX, MAC_FUNCTION_PREFIX },
                { DR_FUNCTION_PREFIX, MAC_FUNCTION_PREFIX },
            };
            // Without these entries the prefix keys would leave the stem dotted:
            // `_xll.DR.METRIC.MTD(` would become `_xldudf_DR_METRIC.MTD(`. The 18-char Windows and
            // TALVEZO keys and the 13-char `DR.` key outrank the prefix keys, so the whole name is
            // rewritten in one step. The result contains no `DR.` for the shorter keys to touch
            // afterwards.
            foreach (var verb in MetricTimeFrameVerbs)
            {
                var macSpelling = MAC_FUNCTION_PREFIX + MetricMacStem + verb;
                // Indexer assignment rather than Add, so a key that repeats one already in the map
                // overwrites it instead of throwing.
                map[WIN_FUNCTION_PREFIX + MetricWinStem + verb] = macSpelling;
                map[DR_FUNCTION_PREFIX + MetricWinStem + verb] = macSpelling;
                map[TALVEZO_FUNCTION_PREFIX + MetricWinStem + verb] = macSpelling;
            }
            return map;
        }

        /// <summary>
        /// This is the reverse of the Windows-prefixed entries only. `TALVEZO.` and bare `DR.`
        /// spellings have no inverse, so a Mac-to-Windows pass always yields the `_xll.DR.` form.
        /// </summary>
        private static Dictionary<string, string> BuildMacToWinMap()
        {
            // Only the Windows-prefixed entries are reversed, so a round trip from a `TALVEZO.` or
            // `DR.` spelling comes back as `_xll.DR.`.
            var map = new Dictionary<string, string>
            {
                { MAC_FUNCTION_PREFIX, WIN_FUNCTION_PREFIX },
            };
            // `_xldudf_DR_METRIC_MTD` (21 chars) is replaced before the 11-char `_xldudf_DR_` key
            // and yields `_xll.DR.METRIC.MTD`. The prefix key alone would give
            // `_xll.DR.METRIC_MTD`.
            foreach (var verb in MetricTimeFrameVerbs)
            {
                map[MAC_FUNCTION_PREFIX + MetricMacStem + verb] = WIN_FUNCTION_PREFIX + MetricWinStem + verb;
            }
            return map;
        }

        /// <summary>
        /// Static field initializers run in textual order, so these maps must stay below the static
        /// string prefixes they read. If placed above them, those fields would still be null and
        /// the builders would throw on a null key.
        /// </summary>
        public static Dictionary<string, string> WIN_TO_MAC_MAP = BuildWinToMacMap();
        public static Dictionary<string, string> MAC_TO_WIN_MAP = BuildMacToWinMap();

        // Longest key first, because a shorter key is often a prefix of a longer one - applying the shorter one first would rewrite the start of the longer one before its turn. Ties are ordered ordinally so the result never depends on dictionary order.
        internal static IReadOnlyList<KeyValuePair<string, string>> OrderLongestKeyFirst(
            IReadOnlyDictionary<string, string> map
        )
        {
            // Returns a materialized list so it can be enumerated once per text node. Tie example:
            // `TALVEZO.` and `_xll.DR.` are both 8 chars, and ordinal order puts `TALVEZO.` first
            // because 'T' sorts before '_'.
            return map.OrderByDescending(kvp => kvp.Key.Length)
                .ThenBy(kvp => kvp.Key, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// Orders the map on every call. ModifyAllFunction orders once and reuses the list for
        /// every file and node.
        /// </summary>
        public static string ReplaceFunctionNames(string text, IReadOnlyDictionary<string, string> map)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            if (map == null) throw new ArgumentNullException(nameof(map));

            return ReplaceInOrder(text, OrderLongestKeyFirst(map));
        }

        /// <summary>
        /// String.Replace is ordinal and case-sensitive and replaces every occurrence anywhere in
        /// the text, including inside quoted strings in a formula. Each key sees the previous keys'
        /// output, which is what lets entries chain. An empty key makes String.Replace throw.
        /// </summary>
        internal static string ReplaceInOrder(string text, IReadOnlyList<KeyValuePair<string, string>> orderedMap)
        {
            foreach (var kvp in orderedMap)
            {
                text = text.Replace(kvp.Key, kvp.Value);
            }
            return text;
        }

        /// <summary>
        /// Discards the recorded entry order; use the overload with the out parameter when the
        /// order is needed for PackExcel.
        /// </summary>
        public static bool ExtractExcel(string filePath, string outDir)
        {
            return ExtractExcel(filePath, outDir, out _);
        }

        /// <summary>
        /// Extracts the Excel file into the output directory and records the archive's entry order.
        /// </summary>
        public static bool ExtractExcel(string filePath, string outDir, out IReadOnlyList<string> entryOrder)
        {
            // Assigned before validation so the out value is an empty list rather than unassigned
            // when the paths are rejected.
            entryOrder = Array.Empty<string>();
            if (filePath.IsNullOrEmpty() || outDir.IsNullOrEmpty())
            {
                return false;
            }

            // Exceptions from extraction or from reading the order are not caught here and reach
            // the caller. The archive is opened twice, once per call.
            CompressUtils.Extract(filePath, outDir);
            entryOrder = CompressUtils.ReadEntryOrder(filePath);
            return true;
        }

        /// <summary>
        /// Packs an extracted Excel directory back into an OOXML (zip) package, preserving the original archive's entry order (see <see cref="ExtractExcel(string, string, out IReadOnlyList{string})"/>).
        /// </summary>
        public static bool PackExcel(string excelDataDir, string outputFilePath, IReadOnlyList<string> entryOrder = null)
        {
            // No argument checks; a null entryOrder is passed through as is.
            return CompressUtils.ZipOpcDirectory(excelDataDir, outputFilePath, entryOrder);
        }

        /// <summary>
        /// Despite its name, excelPath must be an extracted directory; parts are rewritten in
        /// place. `&amp;=` always evaluates its right side, so tables and defined names are still
        /// converted after the worksheet step fails, and the result is false if any step failed.
        /// </summary>
        public static bool ModifyAllFunction(string excelPath, FunctionConversionType conversionType)
        {
            Dictionary<string, string> functionMap;
            switch (conversionType)
            {
                case FunctionConversionType.WinToMac:
                    functionMap = WIN_TO_MAC_MAP;
                    break;
                case FunctionConversionType.MacToWin:
                    functionMap = MAC_TO_WIN_MAP;
                    break;
                default:
                    functionMap = null;
                    break;
            }

            if (functionMap == null)
            {
                LogHelper.Error($@"{nameof(ModifyAllFunction)}: The conversion type '{conversionType}' for the path '{excelPath}' is unknown.");
                return false;
            }

            // Ordered once and shared by all three steps, so every text node uses the same key
            // order.
            var orderedMap = OrderLongestKeyFirst(functionMap);

            // `xl/worksheets` is required
            var ret = ModifierFunction(excelPath, @"worksheets", @"f", orderedMap);

            // `xl/tables` is optional - many workbooks define no tables
            ret &= ModifierFunction(excelPath, @"tables", @"calculatedColumnFormula", orderedMap, @required: false);

            // `xl/workbook.xml` - `<definedName>` values hold formulas too
            ret &= ModifierDefinedNames(excelPath, orderedMap);
            return ret;
        }

        /// <summary>
        /// Defined names keep their formula as `&lt;definedName&gt;` element text, so the same
        /// streaming rewrite applies. A missing workbook.xml is only warned about and counts as
        /// success.
        /// </summary>
        private static bool ModifierDefinedNames(string excelPath, IReadOnlyList<KeyValuePair<string, string>> orderedMap)
        {
            var workbookXmlPath = Path.Combine(excelPath, @"xl", @"workbook.xml");
            if (!File.Exists(workbookXmlPath))
            {
                LogHelper.Warn("ModifyAllFunction " + excelPath + " cannot find xl/workbook.xml");
                return true;
            }
            return ProcessFormulaXmlFile(workbookXmlPath, @"definedName", orderedMap);
        }

        /// <summary>
        /// Searches the whole extracted tree for directories whose name matches directoryPattern,
        /// then rewrites each file directly inside them without entering subfolders. The first file
        /// that fails stops the loop with false, and files already rewritten stay rewritten.
        /// </summary>
        private static bool ModifierFunction(string excelPath, string directoryPattern, string tagName, IReadOnlyList<KeyValuePair<string, string>> orderedMap, bool required = true)
        {
            var directoryNames = Directory.GetDirectories(excelPath, directoryPattern, SearchOption.AllDirectories);
            if (directoryNames.Length == 0)
            {
                // An optional part that is absent is not a failure
                if (required)
                {
                    LogHelper.Warn($@"ModifyAllFunction {excelPath} cannot find {directoryPattern}");
                }
                else
                {
                    LogHelper.Info($@"ModifyAllFunction {excelPath} has no optional {directoryPattern} part, skipping");
                }
                // A missing required part yields false; a missing optional one yields true.
                return !required;
            }

            // Every matching directory is processed, not just the first.
            if (directoryNames.Length > 1)
            {
                LogHelper.Warn($@"{nameof(ModifyAllFunction)} {excelPath} there are {directoryNames.Length} {directoryPattern} dirs, processing all");
            }

            foreach (var directoryName in directoryNames)
            {
                foreach (var file in Directory.GetFiles(directoryName))
                {
                    if (!ProcessFormulaXmlFile(file, tagName, orderedMap))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the file node by node into a temporary file and rewrites only text and CDATA
        /// inside elements named tagName. The source is overwritten only after the whole stream
        /// succeeded and some text actually changed. Returns false after logging on any read, parse
        /// or write error, leaving the source as it was.
        /// </summary>
        private static bool ProcessFormulaXmlFile(string file, string tagName, IReadOnlyList<KeyValuePair<string, string>> orderedMap)
        {
            // GetTempFileName creates an empty file; the finally block deletes it whether or not
            // it was copied.
            var tempFilePath = Path.GetTempFileName();
            try
            {
                // Keep comments and whitespace and write without formatting
                var readerSettings = new XmlReaderSettings
                {
                    IgnoreComments = false,
                    IgnoreWhitespace = false
                };
                // No byte order mark and no indentation, so the rewritten part gains no whitespace
                // the reader did not supply.
                var writerSettings = new XmlWriterSettings
                {
                    Indent = false,
                    Encoding = Utf8NoBom,
                };
                // Passed by ref to the handlers. targetDepth is the reader depth of the open
                // target element, and -1 when outside one.
                var inTargetElement = false;
                var targetDepth = -1;

                bool madeChanges = false;
                using (var reader = XmlReader.Create(file, readerSettings))
                using (var writer = XmlWriter.Create(tempFilePath, writerSettings))
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Start tags are copied here and may switch the in-target flag on.
                                HandleElementNode(reader, writer, tagName, ref inTargetElement, ref targetDepth);
                                break;

                            case XmlNodeType.Text:
                            case XmlNodeType.CDATA:
                                // `|=` keeps the flag set once any node changed.
                                madeChanges |= HandleTextOrCDataNode(reader, writer, orderedMap, inTargetElement);
                                break;

                            case XmlNodeType.EndElement:
                                HandleEndElementNode(reader, writer, ref inTargetElement, ref targetDepth);
                                break;

                            case XmlNodeType.Whitespace:
                            case XmlNodeType.SignificantWhitespace:
                                writer.WriteWhitespace(reader.Value);
                                break;

                            case XmlNodeType.ProcessingInstruction:
                            case XmlNodeType.XmlDeclaration:
                                // For the declaration reader.Name is `xml`, and XmlWriter writes a
                                // processing instruction with that name as the document's
                                // declaration.
                                writer.WriteProcessingInstruction(reader.Name, reader.Value);
                                break;

                            case XmlNodeType.Comment:
                                writer.WriteComment(reader.Value);
                                break;

                            default:
                                writer.WriteNode(reader, false);
                                break;
                        }
                    }
                }

                // Skipping the copy keeps the original bytes of files with nothing to convert.
                if (!madeChanges)
                    return true;

                // Overwrites the source in place; the temp file is still removed in the finally
                // block.
                File.Copy(tempFilePath, file, true);
                return true;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError($"{nameof(ProcessFormulaXmlFile)} - failed processing file {file}");
                return false;
            }
            finally
            {
                // A failed cleanup only logs a warning and does not change the result.
                try
                {
                    if (File.Exists(tempFilePath))
                    {
                        File.Delete(tempFilePath);
                    }
                }
                catch (Exception ex)
                {
                    ex.LogExceptionWarn($"Failed to delete temp file used {tempFilePath} for file conversion.");
                }
            }
        }

        /// <summary>
        /// Copies one start tag with all attributes unchanged; function names in attributes are
        /// never rewritten. Only elements whose local name equals tagName, ignoring prefix and
        /// namespace, enable rewriting.
        /// </summary>
        private static void HandleElementNode(XmlReader reader, XmlWriter writer, string tagName, ref bool inTargetElement, ref int targetDepth)
        {
            // Read while the reader is still on the element, because on an attribute node
            // IsEmptyElement reports false.
            var isEmptyElement = reader.IsEmptyElement;

            // Write opening tag
            var prefix = reader.Prefix;
            var localName = reader.LocalName;
            var namespaceUri = reader.NamespaceURI;

            // Write the element's start tag
            writer.WriteStartElement(prefix, localName, namespaceUri);

            // Copy all attributes
            if (reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    // Namespace declarations arrive as attributes too, so `xmlns` bindings are
                    // copied along with ordinary attributes.
                    writer.WriteAttributeString(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                }

                // Move back to the element
                reader.MoveToElement();
            }

            // Check if we're entering a target element
            if (!isEmptyElement && localName == tagName)
            {
                // An empty element such as `<f/>` has no text, so it is never marked as a target.
                inTargetElement = true;
                targetDepth = reader.Depth;
            }

            // If the element is empty, it's already complete, close it
            if (isEmptyElement)
            {
                // The reader reports no EndElement for an empty element, so its tag must be closed
                // here.
                writer.WriteEndElement();

                // Check if we're exiting the target element
                if (inTargetElement && reader.Depth == targetDepth)
                {
                    inTargetElement = false;
                    targetDepth = -1;
                }
            }
        }

        /// <summary>
        /// Text outside a target element is written unchanged. CDATA goes back through WriteString,
        /// so its characters are written as escaped text rather than as a CDATA section.
        /// </summary>
        private static bool HandleTextOrCDataNode(XmlReader reader, XmlWriter writer, IReadOnlyList<KeyValuePair<string, string>> orderedMap, bool inTargetElement)
        {
            var value = reader.Value;
            var oldValue = value;
            
            if (inTargetElement && !string.IsNullOrEmpty(value))
            {
                // Replace function prefixes in the content
                value = ReplaceInOrder(value, orderedMap);
            }
            writer.WriteString(value);
            // Ordinal comparison: true only when a replacement actually altered the text.
            return !string.Equals(value, oldValue, StringComparison.Ordinal);
        }

        private static void HandleEndElementNode(XmlReader reader, XmlWriter writer, ref bool inTargetElement, ref int targetDepth)
        {
            // Always writes a full `</name>` closing tag; empty elements never reach this method.
            writer.WriteFullEndElement();

            // Check if we're exiting the target element
            if (inTargetElement && reader.Depth == targetDepth)
            {
                // A target's end tag has the same reader depth as its start tag, which is how
                // leaving the target is detected.
                inTargetElement = false;
                targetDepth = -1;
            }
        }

        /// <summary>
        /// Adds the DRWIN- prefix to every Flex binding's id that lacks it, e.g. `{1A2B}` becomes
        /// `{DRWIN-1A2B}`. Returns false when no Flex binding is found or an error occurs;
        /// otherwise returns true unless a save failed. Ids that already carry the prefix are only
        /// logged.
        /// </summary>
        public static bool DetachConnectionToDrOfficeJsAddin(string excelDataDir)
        {
            try
            {
                var webExtensionTuples = GetAllDrOfficeJsAddinElements(excelDataDir);
                if (webExtensionTuples.Count == 0)
                    return false;

                var ret = true;

                // Group by individual file used
                foreach (var xmlFile in webExtensionTuples.GroupBy(tuple => tuple.file))
                {
                    var filePath = xmlFile.Key;
                    var madeChange = false;

                    // Update all the `id` in all the `webextension` tags in this file
                    foreach (var tuple in xmlFile)
                    {
                        var webExtension = tuple.webextension;
                        // TrimStart and TrimEnd remove every leading and trailing brace; the id is
                        // wrapped in exactly one pair again when written.
                        var uniqueIdValue = webExtension.GetAttribute("id").TrimStart('{').TrimEnd('}');
                        if (IsDetachedContainerId(uniqueIdValue))
                        {
                            LogHelper.Warn($@"{nameof(DetachConnectionToDrOfficeJsAddin)} - file = {filePath} is already detached from the DR Office.js (Flex) add-in");
                            continue;
                        }

                        // Change the unique id to detach from the Office.js connection
                        LogHelper.Info($@"{nameof(DetachConnectionToDrOfficeJsAddin)} - detaching file = {filePath} from the DR Office.js (Flex) add-in");
                        // Each doubled brace in the interpolated string is a literal brace, so the
                        // value is `{DRWIN-...}`.
                        webExtension.SetAttribute("id", $"{{{SpecialNonOfficeJsPrefix}{uniqueIdValue}}}");
                        madeChange = true;
                    }

                    // Save changes to file
                    if (madeChange)
                    {
                        // Each file was loaded into one XmlDocument, so all elements of a group
                        // share it, and saving the first element's owner document writes every
                        // change made in that file.
                        ret &= FinalizeXmlDoc(filePath, xmlFile.First().webextension.OwnerDocument);
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(DetachConnectionToDrOfficeJsAddin));
                return false;
            }
        }

        /// <summary>
        /// <c>true</c> when the workbook carries a Flex add-in web extension whose <c>we:webextension/@id</c> is not detached (no `DRWIN-` prefix).
        /// Unreadable packages return <c>false</c>.
        /// </summary>
        public static bool IsDrOfficeJsAddinAttached(string xlsxFilePath)
        {
            // Extracts the package into a unique temp directory, which is deleted in every case.
            // Returns true if any Flex binding has a non-empty id without the DRWIN- prefix.
            if (string.IsNullOrWhiteSpace(xlsxFilePath) || !File.Exists(xlsxFilePath))
                return false;

            string tempDir = null;
            try
            {
                tempDir = DirectoryUtils.GetAndCreateUniqueTempDir();
                if (!ExtractExcel(xlsxFilePath, tempDir))
                    return false;

                // Checked first so that a workbook without web extension files returns before
                // GetAllDrOfficeJsAddinElements logs its missing-files warning.
                if (Directory.GetFiles(tempDir, $"*{WebExtensionsFileName}*", SearchOption.AllDirectories).Length == 0)
                    return false;

                // An element with an empty id does not count as attached.
                return GetAllDrOfficeJsAddinElements(tempDir).Any(tuple =>
                {
                    var id = tuple.webextension.GetAttribute("id").TrimStart('{').TrimEnd('}');
                    return !string.IsNullOrWhiteSpace(id) && !IsDetachedContainerId(id);
                });
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(IsDrOfficeJsAddinAttached));
                return false;
            }
            finally
            {
                if (tempDir != null)
                {
                    try
                    {
                        DirectoryUtils.DeleteDirectoryRecursive(tempDir);
                    }
                    catch (Exception cleanupEx)
                    {
                        cleanupEx.LogExceptionWarn($"{nameof(IsDrOfficeJsAddinAttached)} - temp cleanup");
                    }
                }
            }
        }

        /// <summary>
        /// Reattaches existing bindings only; a workbook without a Flex binding returns false.
        /// </summary>
        public static bool ReattachConnectionToDrOfficeJsAddin(string excelDataDir)
        {
            return ReattachConnectionToDrOfficeJsAddin(excelDataDir, false, null);
        }

        /// <summary>
        /// Uses the default reference id when a binding has to be created.
        /// </summary>
        public static bool ReattachConnectionToDrOfficeJsAddin(string excelDataDir, bool createBindingIfMissing)
        {
            return ReattachConnectionToDrOfficeJsAddin(excelDataDir, createBindingIfMissing, null);
        }

        /// <summary>
        /// Reattaches an already extracted workbook to the DR Office.js (Flex) add-in:
        /// DRWIN-* bindings are repaired; when no Flex binding exists
        /// and <paramref name="createBindingIfMissing"/> is true, a minimal binding
        /// under <c>xl/webextensions</c> is created.
        /// </summary>
        /// <param name="referenceId">
        /// The add-in id for a created binding (its <c>we:webextension/we:reference/@id</c>); <see cref="OfficeJsId"/> when empty
        /// </param>
        public static bool ReattachConnectionToDrOfficeJsAddin(
            string excelDataDir,
            bool createBindingIfMissing,
            string referenceId
        )
        {
            try
            {
                var webExtensionTuples = GetAllDrOfficeJsAddinElements(excelDataDir);
                // Detached bindings also count as Flex here, so an empty list means the workbook
                // has neither attached nor detached bindings.
                if (webExtensionTuples.Count == 0)
                {
                    if (createBindingIfMissing)
                        return CreateDrOfficeJsAddinBinding(excelDataDir, referenceId);

                    return false;
                }

                var ret = true;

                // Group by individual file used
                foreach (var xmlFile in webExtensionTuples.GroupBy(tuple => tuple.file))
                {
                    var filePath = xmlFile.Key;
                    var madeChange = false;

                    // Update all the `id` in all the `webextension` tags in this file
                    foreach (var tuple in xmlFile)
                    {
                        var webExtension = tuple.webextension;
                        var uniqueIdValue = webExtension.GetAttribute("id").TrimStart('{').TrimEnd('}');
                        if (IsDetachedContainerId(uniqueIdValue))
                        {
                            // Change the unique id to reattach to the Office.js connection
                            LogHelper.Info($@"{nameof(ReattachConnectionToDrOfficeJsAddin)} - attaching file = {filePath} to the DR Office.js (Flex) add-in");
                            // The prefix is matched ignoring case, but only its length is used, so
                            // `drwin-` is stripped the same way. Example: `DRWIN-1A2B` becomes
                            // `1A2B`, written back as `{1A2B}`.
                            var uniqueIdValueActual = uniqueIdValue.Substring(SpecialNonOfficeJsPrefix.Length);
                            webExtension.SetAttribute("id", $"{{{uniqueIdValueActual}}}");
                            madeChange = true;
                        }
                        else
                        {
                            LogHelper.Warn($@"{nameof(ReattachConnectionToDrOfficeJsAddin)} - file = {filePath} is already attached to the DR Office.js (Flex) add-in");
                        }
                    }

                    // Save changes to file
                    if (madeChange)
                    {
                        // Saved through the shared owner document, as in
                        // DetachConnectionToDrOfficeJsAddin.
                        ret &= FinalizeXmlDoc(filePath, xmlFile.First().webextension.OwnerDocument);
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(ReattachConnectionToDrOfficeJsAddin));
                return false;
            }
        }

        /// <summary>
        /// Creates a minimal Flex add-in binding (web extension, task pane and their registrations) in an extracted workbook
        /// that has no web extension parts at all. <paramref name="referenceId"/> is written as the add-in reference id;
        /// <see cref="CreatedBindingReferenceId"/> is used when it is empty.
        /// </summary>
        private static bool CreateDrOfficeJsAddinBinding(string excelDataDir, string referenceId)
        {
            try
            {
                // Null, empty or whitespace-only input falls back to the default id. The value is
                // inserted into XML text as is, so it must not contain quotes, `<` or `&`.
                var addInReferenceId = referenceId?.Trim();
                if (string.IsNullOrEmpty(addInReferenceId)) addInReferenceId = CreatedBindingReferenceId;
                var contentTypesPath = Path.Combine(excelDataDir, @"[Content_Types].xml");
                var rootRelsPath = Path.Combine(excelDataDir, @"_rels", ".rels");
                // Both package-level files must exist, because the new parts are registered in
                // them.
                if (!File.Exists(contentTypesPath) || !File.Exists(rootRelsPath))
                {
                    LogHelper.Warn($@"{nameof(CreateDrOfficeJsAddinBinding)} {excelDataDir} - missing [Content_Types].xml or _rels/.rels; cannot create add-in binding");
                    return false;
                }

                // Never overwrite a workbook that references/contains any webextension part.
                var hasWebExtensionPart = File
                    .ReadAllText(contentTypesPath)
                    .IndexOf(WebExtensionsFileName, StringComparison.OrdinalIgnoreCase) >= 0;
                // Either signal blocks creation. At this point no Flex binding was found, so any
                // web extension text or file belongs to another add-in.
                var hasWebExtensionFileSurface = Directory.GetFiles(
                    excelDataDir,
                    $"*{WebExtensionsFileName}*",
                    SearchOption.AllDirectories
                ).Length > 0;
                if (hasWebExtensionPart || hasWebExtensionFileSurface)
                {
                    LogHelper.Warn($@"{nameof(CreateDrOfficeJsAddinBinding)} {excelDataDir} - a webextension part is already present/declared but none are TalveZo-Flex; refusing to create a binding to avoid overwriting a non-Talvezo add-in");
                    return false;
                }

                var webExtensionsDir = Path.Combine(excelDataDir, @"xl", WebExtensionsFolderName);
                var webExtensionsRelsDir = Path.Combine(webExtensionsDir, @"_rels");
                // Creates `xl/webextensions` and its `_rels` subfolder in one call.
                Directory.CreateDirectory(webExtensionsRelsDir);
                try
                {
                    // Uppercase GUID in `D` format, wrapped in braces below, e.g. `{1A2B...}`.
                    var containerId = Guid.NewGuid().ToString("D").ToUpperInvariant();
                    // `rIdDr` followed by 12 hex characters, which are checked against existing
                    // ids before the relationship is inserted.
                    var relationshipId = "rIdDr" + Guid.NewGuid().ToString("N").Substring(0, 12);
                    // The reference element carries the chosen add-in id with the fixed version,
                    // store and store type.
                    File.WriteAllText(
                        Path.Combine(webExtensionsDir, "webextension1.xml"),
                        $@"<?xml version=""1.0"" encoding=""utf-8""?><we:webextension xmlns:we=""http://schemas.microsoft.com/office/webextensions/webextension/2010/11"" id=""{{{containerId}}}"" xmlns:r=""http://schemas.openxmlformats.org/officeDocument/2006/relationships""><we:reference id=""{addInReferenceId}"" version=""{CreatedBindingReferenceVersion}"" store=""{CreatedBindingReferenceStore}"" storeType=""{CreatedBindingReferenceStoreType}"" /><we:alternateReferences /><we:properties /><we:bindings /><we:snapshot /></we:webextension>"
                    );
                    // One hidden (`visibility="0"`) task pane docked right, 350 wide, whose `rId1`
                    // reference is resolved by the relationships file written next.
                    File.WriteAllText(
                        Path.Combine(webExtensionsDir, "taskpanes.xml"),
                        @"<?xml version=""1.0"" encoding=""utf-8""?><wetp:taskpanes xmlns:wetp=""http://schemas.microsoft.com/office/webextensions/taskpanes/2010/11"" xmlns:r=""http://schemas.openxmlformats.org/officeDocument/2006/relationships""><wetp:taskpane dockstate=""right"" visibility=""0"" width=""350"" row=""0""><wetp:webextensionref r:id=""rId1"" /></wetp:taskpane></wetp:taskpanes>"
                    );
                    // Links the task pane's `rId1` to `webextension1.xml`, relative to the
                    // webextensions folder.
                    File.WriteAllText(
                        Path.Combine(webExtensionsRelsDir, "taskpanes.xml.rels"),
                        @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?><Relationships xmlns=""http://schemas.openxmlformats.org/package/2006/relationships""><Relationship Id=""rId1"" Type=""http://schemas.microsoft.com/office/2011/relationships/webextension"" Target=""webextension1.xml"" /></Relationships>"
                    );

                    // `||` short-circuits, so the root relationship is added only after the
                    // content types were registered.
                    if (!TryRegisterWebExtensionContentTypes(contentTypesPath)
                        || !TryRegisterWebExtensionRelationship(rootRelsPath, relationshipId))
                    {
                        // Roll back the created parts so the package is not left with a half-registered webextension part.
                        TryDeleteDirectory(webExtensionsDir);
                        return false;
                    }
                }
                catch
                {
                    // Removes the new folder, then rethrows so the outer handler logs the error
                    // and returns false.
                    TryDeleteDirectory(webExtensionsDir);
                    throw;
                }

                LogHelper.Info($@"{nameof(CreateDrOfficeJsAddinBinding)} {excelDataDir} - created DR Office.js (Flex) add-in binding (reference id = {addInReferenceId})");
                return true;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(CreateDrOfficeJsAddinBinding));
                return false;
            }
        }

        /// <summary>
        /// Removes a folder and its contents; failures are only logged, so callers carry on to
        /// their own return.
        /// </summary>
        private static void TryDeleteDirectory(string dir)
        {
            try
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, recursive: true);
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn($@"{nameof(TryDeleteDirectory)} {dir}");
            }
        }

        private static bool TryRegisterWebExtensionContentTypes(string contentTypesPath)
        {
            // Works on raw text rather than parsing XML. If either part name is already present,
            // both are treated as registered.
            var contentTypesXml = File.ReadAllText(contentTypesPath);
            if (contentTypesXml.IndexOf("/xl/webextensions/webextension1.xml", StringComparison.OrdinalIgnoreCase) >= 0
                || contentTypesXml.IndexOf("/xl/webextensions/taskpanes.xml", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
            // The last `</Types>` is used so the overrides land inside the root element.
            var typesEndTagIndex = contentTypesXml.LastIndexOf("</Types>", StringComparison.OrdinalIgnoreCase);
            if (typesEndTagIndex < 0)
            {
                LogHelper.Warn($@"{nameof(TryRegisterWebExtensionContentTypes)} - </Types> not found in {contentTypesPath}");
                return false;
            }
            var overrideXml =
                $@"<Override PartName=""/xl/webextensions/webextension1.xml"" ContentType=""{WebExtensionContentType}"" /><Override PartName=""/xl/webextensions/taskpanes.xml"" ContentType=""{WebExtensionTaskPanesContentType}"" />";
            // Inserts the two Override entries just before `</Types>` and rewrites the whole file.
            File.WriteAllText(contentTypesPath, contentTypesXml.Insert(typesEndTagIndex, overrideXml));
            return true;
        }

        private static bool TryRegisterWebExtensionRelationship(string rootRelsPath, string relationshipId)
        {
            // Also plain text; the relationship's Target is relative to the package root.
            var rootRelsXml = File.ReadAllText(rootRelsPath);
            // Any mention of the task-panes relationship type counts as already registered.
            if (rootRelsXml.IndexOf("webextensiontaskpanes", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
            // A random id already present in the file is reported as failure, so the caller rolls
            // back the created parts.
            if (rootRelsXml.IndexOf($@"Id=""{relationshipId}""", StringComparison.Ordinal) >= 0)
            {
                LogHelper.Warn(
                    $@"{nameof(TryRegisterWebExtensionRelationship)} - relationship id {relationshipId} already present in {rootRelsPath}"
                );
                return false;
            }
            var relationshipsEndTagIndex = rootRelsXml.LastIndexOf("</Relationships>", StringComparison.OrdinalIgnoreCase);
            if (relationshipsEndTagIndex < 0)
            {
                LogHelper.Warn($@"{nameof(TryRegisterWebExtensionRelationship)} - </Relationships> not found in {rootRelsPath}");
                return false;
            }
            var relationshipXml =
                $@"<Relationship Id=""{relationshipId}"" Type=""{WebExtensionTaskPanesRelationshipType}"" Target=""xl/webextensions/taskpanes.xml"" />";
            // Inserted just before the last `</Relationships>` so it stays inside the root
            // element.
            File.WriteAllText(rootRelsPath, rootRelsXml.Insert(relationshipsEndTagIndex, relationshipXml));
            return true;
        }

        /// <summary>
        /// Returns the first Flex add-in web extension element and its file, or <c>(null, null)</c> when there is none.
        /// </summary>
        public static (string file, XmlElement webextension) GetDrOfficeJsAddinXmlElement(string excelDataDir)
        {
            // First in Directory.GetFiles order, then document order. Changes to the returned
            // element reach the file only when its document is saved.
            var tuples = GetAllDrOfficeJsAddinElements(excelDataDir);
            return tuples.Count > 0 ? (tuples[0].file, tuples[0].webextension) : (null, null);
        }

        /// <summary>
        /// An element counts as Flex if its id has the DRWIN- prefix, if any `we:customFunctionIds`
        /// text starts with the Mac prefix (ignoring case and leading whitespace), or if any
        /// `we:reference` id is in the known set.
        /// </summary>
        private static bool IsDrOfficeJsFlexWebExtension(XmlElement webextension)
        {
            var uniqueIdValue = webextension.GetAttribute("id").TrimStart('{').TrimEnd('}');
            if (IsDetachedContainerId(uniqueIdValue))
                return true;

            // Lookup is by literal qualified name, so only elements written with the `we` prefix
            // are found.
            var elements = webextension.GetElementsByTagName("we:customFunctionIds");
            if (elements.Cast<XmlElement>().Any(customFunctionIds =>
                    customFunctionIds.InnerText
                        .TrimStart()
                        .StartsWith(MAC_FUNCTION_PREFIX, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            return webextension.GetElementsByTagName("we:reference").Cast<XmlElement>().Any(reference =>
            {
                var referenceId = reference.GetAttribute("id").TrimStart('{').TrimEnd('}');
                // Braces are trimmed before lookup, and the set compares ids ignoring case.
                return DrOfficeJsReferenceIds.Contains(referenceId);
            });
        }

        // Add-in ids (`we:webextension/we:reference/@id`) recognised as the Flex add-in
        private static readonly HashSet<string> DrOfficeJsReferenceIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "wa200004835",
            "wa200005003",
            "wa200005002",
        };

        /// <summary>
        /// Does not throw. A file that fails to load is skipped with a warning, and any other error
        /// returns whatever was collected so far.
        /// </summary>
        private static List<(string file, XmlElement webextension)> GetAllDrOfficeJsAddinElements(string excelDataDir)
        {
            var webExtensionList = new List<(string file, XmlElement webextension)>();
            try
            {
                // get all files whose name contains `webextension` (e.g. `webextension1.xml`, `webextension2.xml`)
                var webExtensionFiles = Directory.GetFiles(excelDataDir, $"*{WebExtensionsFileName}*", SearchOption.AllDirectories);
                // Returns the empty list, which callers treat as having no binding.
                if (webExtensionFiles.Length == 0)
                {
                    LogHelper.Warn($@"{nameof(GetAllDrOfficeJsAddinElements)} {excelDataDir} cannot find {WebExtensionsFolderName} files");
                    return webExtensionList;
                }

                // find all the `webextension` tags in the file
                foreach (var file in webExtensionFiles)
                {
                    try
                    {
                        var xmlDoc = new XmlDocument();
                        // Disposed at the end of the try block; the document is already fully
                        // loaded, so the file is not held open when FinalizeXmlDoc later writes to
                        // it.
                        using var reader = XmlReader.Create(file);
                        xmlDoc.Load(reader);
                        // XmlDocument's default whitespace handling applies, so insignificant
                        // whitespace between elements is not kept when FinalizeXmlDoc saves the
                        // document.
                        foreach (var webextension in
                                 xmlDoc.GetElementsByTagName("we:webextension").Cast<XmlElement>()
                                     .Where(IsDrOfficeJsFlexWebExtension))
                        {
                            webExtensionList.Add((file, webextension));
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.LogExceptionWarn($@"{nameof(GetAllDrOfficeJsAddinElements)} - failed extracting Addin office js element from file = {file}");
                    }
                }

                return webExtensionList;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(GetAllDrOfficeJsAddinElements));
                return webExtensionList;
            }
        }

        /// <summary>
        /// Updates the platform marker stored in `xl/sharedStrings.xml`.
        /// </summary>
        public static bool UpdateSavedPlatformInStorage(string excelDataDir, FunctionConversionType functionConversionType)
        {
            // Only a missing file is handled; read and write errors propagate to the caller.
            var filePath = Path.Combine(excelDataDir, "xl", "sharedStrings.xml");
            if (!File.Exists(filePath))
            {
                LogHelper.Warn($@"{nameof(UpdateSavedPlatformInStorage)} {excelDataDir} cannot find sharedStrings.xml");
                return false;
            }

            using var reader = new StreamReader(filePath);
            var content = reader.ReadToEnd();
            // The reader must be closed before the StreamWriter opens the same path for writing.
            // `using var` alone would dispose it only at the end of the method.
            reader.Close();

            // Plain text replace of every occurrence of the marker, anywhere in the file.
            content = functionConversionType switch
            {
                FunctionConversionType.WinToMac => content.Replace(WIN_STRING_IN_STORAGE, MAC_STRING_IN_STORAGE),
                FunctionConversionType.MacToWin => content.Replace(MAC_STRING_IN_STORAGE, WIN_STRING_IN_STORAGE),
                _ => content,
            };

            // The file is rewritten even when nothing changed, including for None.
            using var writer = new StreamWriter(filePath);
            writer.Write(content);
            writer.Close();

            // Reports whether the target marker is present after the swap. A file that already
            // held it returns true, and a file with neither marker returns false.
            return functionConversionType switch
            {
                FunctionConversionType.MacToWin => content.Contains(WIN_STRING_IN_STORAGE),
                FunctionConversionType.WinToMac => content.Contains(MAC_STRING_IN_STORAGE),
                _ => false,
            };
        }

        /// <summary>
        /// Overwrites filePath with the whole document, using the same no-BOM, unindented settings
        /// as the streaming rewrite. Returns false after logging if writing fails.
        /// </summary>
        private static bool FinalizeXmlDoc(string filePath, XmlDocument xmlDoc)
        {
            try
            {
                var writerSettings = new XmlWriterSettings
                {
                    Indent = false,
                    Encoding = Utf8NoBom,
                };
                // Disposed at method end; the explicit Close flushes the output before the success
                // result is returned.
                using var writer = XmlWriter.Create(filePath, writerSettings);
                xmlDoc.Save(writer);
                writer.Close();
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(FinalizeXmlDoc));
                return false;
            }

            return true;
        }

        // XML parts are written as UTF-8 without a byte order mark.
        private static readonly System.Text.Encoding Utf8NoBom = new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
    }
}

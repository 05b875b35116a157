/*
 * Groups shared names and numbers: a control sheet name, document property keys, platform labels
 * and numeric bounds used with these documents.
 */
namespace Talvezo.DotNet.Models
{
	public class DrDefinitions
	{
		/// <summary>
		/// The unit is megabytes, as the name states; the value is 10.
		/// </summary>
		public const int CheckDrControlSheetExistenceFileSizeMB = 10;

		public const string DrControlSheetName = "dr_control";
		public const string DrFileGuidProp = "dr_document_master";
		public const string DrVersionGuidProp = "dr_document";
		public const string FileCreateTime = "CreateTime";
		public const string ExcelConvertedFromPdfFileNameNoExt = "converted";
		
		public const string WindowsSavingPlatform = "windows";
		public const string MacSavingPlatform = "mac";
		public const string DrSavingPlatform = "_dr_saving_platform";
		public const string DrReportLibraries = "_dr_report_libraries";
		/// <summary>
		/// Min and Max form a pair of int bounds, 430 and 440.
		/// </summary>
		public const int DrReportLibrariesMin = 430;
		public const int DrReportLibrariesMax = 440;
	}
}

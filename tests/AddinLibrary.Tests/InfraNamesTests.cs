using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using TalveZo.DotNet.Infra.Abstracts;
using TalveZo.DotNet.Infra.Services;
using TalveZo.Dotnet.Infra.DependencyInjection;
using TalveZo.Dotnet.Infra.Services;
using Talvezo.DotNet.Infra.Helpers;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Models.DynamicRanges;
using Talvezo.DotNet.Models.ReportBuilder;
using Talvezo.DotNet.Models.Ribbons;
using Talvezo.DotNet.ServerModels;
using Talvezo.DotNet.Utils.Json;
using Xunit;

namespace AddinLibrary.Tests
{
    public class NameRangesProviderTests
    {
        [Fact]
        public void ReportNames()
        {
            var p = new ReportNameRangesProvider();
            Assert.Equal("dr_report_7", p.GetReportNameRange(7));
            Assert.Null(p.GetReportNameRange(0));
            Assert.Equal("dr_report_7_row_r1", p.GetReportRowNameRange(7, "r1"));
            Assert.Equal("r1", p.GetReportRowNameRange(0, "r1"));
            Assert.Equal("dr_report_7_column_c2", p.GetReportColumnNameRange(7, "c2"));
            Assert.Equal("dr_report_7_user_cell_3_4", p.GetReportUserCellNameRange(7, new ReportOffsetAddressModel { RowOffset = 3, ColumnOffset = 4 }));
            Assert.Equal("dr_report_7_user_cell", p.GetReportUserCellNameRange(7));
        }

        [Fact]
        public void BudgetNames()
        {
            var p = new BudgetNameRangesProvider();
            Assert.Equal("dr_budget_7_row_r1", p.GetBudgetRowNameRange(7, "r1"));
            Assert.Equal("c2", p.GetBudgetColumnNameRange(-1, "c2"));
            Assert.Equal("dr_budget_7_user_cell_1_2", p.GetBudgetUserCellNameRange(7, new ReportOffsetAddressModel { RowOffset = 1, ColumnOffset = 2 }));
        }

        [Fact]
        public void IsNameRange_DoesNotTakeAnotherIdWithTheSamePrefix()
        {
            var report = new ReportNameRangesProvider();
            Assert.True(report.IsReportNameRange("Sheet1!dr_report_1_row_r1", 1));
            Assert.True(report.IsReportNameRange("dr_report_1", 1));
            Assert.False(report.IsReportNameRange("dr_report_12_row_r1", 1));
            Assert.False(report.IsReportNameRange("dr_budget_1_row_r1", 1));
            var budget = new BudgetNameRangesProvider();
            Assert.True(budget.IsBudgetNameRange("dr_budget_3_column_c", 3));
            Assert.False(budget.IsBudgetNameRange("dr_budget_31", 3));
        }
    }

    public class WorksheetsNamesProviderTests
    {
        private readonly WorksheetsNamesProvider _p = new WorksheetsNamesProvider();

        [Fact]
        public void CountsPastTheHighestTakenNumber()
        {
            Assert.Equal("Report 1", _p.GetUniqueSheetName(new List<string> { "Sheet1" }, "Report"));
            Assert.Equal("Report 4", _p.GetUniqueSheetName(new List<string> { "Report", "Report 3", "Report 1" }, "Report"));
        }

        [Fact]
        public void WithoutCounterKeepsThePrefixUnlessItIsTaken()
        {
            Assert.Equal("Report", _p.GetUniqueSheetName(new List<string> { "Sheet1", "Reports" }, "Report", addCounter: false));
            Assert.Equal("Report 1", _p.GetUniqueSheetName(new List<string> { "Report" }, "Report", addCounter: false));
            Assert.Equal("Report 3", _p.GetUniqueSheetName(new List<string> { "Report 2" }, "Report", addCounter: false));
        }
    }

    public class NameRangeHelperTests
    {
        [Fact]
        public void CleanRefersTo_DropsRefsOfTheDeletedSheet()
        {
            Assert.Equal("=Data!$A$1", NameRangeHelper.CleanRefersToFromUndefinedRef("='Old'!#REF!,Data!$A$1", "Old"));
            Assert.Equal("=Data!$A$1,", NameRangeHelper.CleanRefersToFromUndefinedRef("=Data!$A$1,'Old'!#REF!", "Old"));
            Assert.Equal("=Data!$A$1", NameRangeHelper.CleanRefersToFromUndefinedRef("=Data!$A$1", null));
        }

        [Fact]
        public void CreateRefersTo_JoinsWithoutDuplicates()
        {
            Assert.Equal("=Data!$A$1,Data!$B$1", NameRangeHelper.CreateRefersToFromSeveralRefersTos(null, new HashSet<string> { "=Data!$A$1", "Data!$B$1" }));
            Assert.Equal("=Data!$A$1,Data!$C$1", NameRangeHelper.CreateRefersToFromSeveralRefersTos("=Data!$A$1", new HashSet<string> { "=Data!$A$1", "=Data!$C$1" }));
            Assert.Null(NameRangeHelper.CreateRefersToFromSeveralRefersTos("=Data!$A$1", new HashSet<string>()));
        }
    }

    public class DependencyInjectionTests
    {
        [Fact]
        public void AddInfraDependencies_ResolvesEachService()
        {
            var services = new ServiceCollection();
            services.AddInfraDependencies();
            var accessor = new HttpContextAccessor { HttpContext = new DefaultHttpContext() };
            accessor.HttpContext.Request.QueryString = new QueryString("?features=[\"drill\",\"budgets\"]");
            services.AddSingleton<IHttpContextAccessor>(accessor);

            using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true });
            Assert.IsType<ReportNameRangesProvider>(provider.GetRequiredService<IReportNameRangesProvider>());
            Assert.IsType<BudgetNameRangesProvider>(provider.GetRequiredService<IBudgetNameRangesProvider>());
            Assert.IsType<WorksheetsNamesProvider>(provider.GetRequiredService<IWorksheetsNamesProvider>());
            using var scope = provider.CreateScope();
            var features = scope.ServiceProvider.GetRequiredService<IFeaturesPermissions>();
            Assert.True(features.HasFeature("budgets"));
            Assert.False(features.HasFeature("reports"));
        }

        [Fact]
        public void FeaturesPermissions_WithoutRequestHasNoFeature()
        {
            Assert.False(new FeaturesPermissions(new HttpContextAccessor()).HasFeature("budgets"));
        }
    }
}

namespace AddinLibrary.Tests
{
    public class ModelEnumNamesTests
    {
        private static string Names<T>(int from, int count) => string.Join(" ", Enumerable.Range(from, count).Select(i => ((T)(object)i).ToString()));

        // The enums carry other model versions' names as second names of the same values; the names written out stay the original ones.
        [Fact]
        public void SharedValuesKeepTheirOriginalNames()
        {
            Assert.Equal("None Date Time Text Integer Float Bool Unspecified", Names<DataType>(0, 8));
            Assert.Equal("Legacy Formula Table Metric", Names<WidgetKind>(0, 4));
            Assert.Equal("widgetFilter globalFilter selectorValue scenario globalFilterV2 tableFilter", Names<RibbonObjectType>(1, 6));
            Assert.Equal("DoNothing DeleteAllRowsButFirstOne Redraw DisableUpdateData", Names<DynamicRangePostValidationAction>(0, 4));
            Assert.Equal("{\"Kind\":\"Metric\",\"Type\":\"Text\"}", new KindAndType().Serialize());
        }

        public class KindAndType
        {
            public WidgetKind Kind { get; set; } = WidgetKind.METRIC;
            public DataType Type { get; set; } = DataType.STRING;
        }
    }
}

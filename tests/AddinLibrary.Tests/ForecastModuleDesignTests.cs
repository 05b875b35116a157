using System.Collections.Generic;
using System.Linq;
using AddinInterfaces.ForecastModule;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models.DynamicRanges;
using AddinInterfaces.Models.ForecastModule;
using Microsoft.Office.Interop.Excel;
using Talvezo.DotNet.Infra.Services;
using Talvezo.DotNet.Models.ForecastModule;
using Xunit;

namespace AddinLibrary.Tests
{
    /// <summary>AddinInterfaces forecast module design: the month and formula names of a dynamic range's forecast module.</summary>
    public class ForecastModuleDesignTests
    {
        private readonly DrawHost _host = new DrawHost();
        private readonly ForecastModuleDesignHandler _handler;
        private readonly ForecastModuleMetadata _metadata = new ForecastModuleMetadata { RawFunction = "=@GROWTH($B2,0.1)" };

        public ForecastModuleDesignTests()
        {
            _handler = new ForecastModuleDesignHandler(new ForecastModuleFunctionParser(), _host.Ctrl);
            _host.Ctrl.DataStorage = HandedIn<IDataStorage>.With(("GetDynamicRange", a => new DynamicRangeStorage { Id = 7, ForecastModule = _metadata }));
        }

        private DynamicRangeSchema Schema(params string[] columns) =>
            new DynamicRangeSchema { Id = 7, ForecastModuleSchema = new ForecastModuleSchema { Columns = columns.ToList(), Metadata = _metadata } };

        private List<string> Fm7Names() => _host.AllNames().Where(n => n.Contains("fm_7_")).ToList();

        [Fact]
        public void MonthAndFormulaNamesAreWrittenReadAndRemoved()
        {
            var names = _host.Book.Names;
            names.Add("fm_7_month_4", _host.Sheet.Range["F2:F5"]);   // left from a longer schema
            names.Add("fm_7_param_rate_col", _host.Sheet.Range["H2"]);
            names.Add("fm_8_month_1", _host.Sheet.Range["C2:C5"]);

            _handler.UpdateForecastModuleNameRanges(_host.Context, Schema("C", "D", "E"), _host.Sheet.Range["C2:E5"]);

            Assert.Equal(new[] { "fm_7_formula", "fm_7_month_1", "fm_7_month_2", "fm_7_month_3" }, Fm7Names());
            Assert.Equal(("=Sheet1!$D$2:$D$5", "=GROWTH($B2,0.1)"), (_host.RefersTo("fm_7_month_2"), _host.RefersTo("fm_7_formula")));
            var info = _handler.GetForecastModuleInfo(_host.Context, 7);
            Assert.Equal(new[] { "C", "D", "E" }, info.Columns);
            Assert.Same(_metadata, info.Metadata);

            // a copied sheet holds the names as its own: the sheet's module reads them
            _host.Sheet.Copy(After: _host.Sheet);
            var copy = (Worksheet)_host.Book.Worksheets[2];
            Assert.Equal(new[] { "C", "D", "E" }, _handler.GetLocalSheetForecastModule(_host.Context, copy, new DynamicRangeStorage { Id = 7 }).Columns);

            _handler.RemoveForecastModuleNameRanges(_host.Context, 7);
            Assert.Equal(new[] { "fm_8_month_1" }, _host.AllNames().Where(n => !n.Contains("!")));
        }

        [Fact]
        public void NoFormulaRangeOrFunctionWritesNoNames()
        {
            _metadata.RawFunction = "=";
            _handler.UpdateForecastModuleNameRanges(_host.Context, Schema("C"), null);
            Assert.Empty(Fm7Names());
            Assert.Null(_handler.GetLocalSheetForecastModule(_host.Context, _host.Sheet, null));
        }
    }
}

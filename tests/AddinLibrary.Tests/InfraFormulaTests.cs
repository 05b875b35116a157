using System;
using System.Collections.Generic;
using System.Linq;
using Talvezo.DotNet.Infra.Helpers;
using Talvezo.DotNet.Infra.Services;
using Talvezo.DotNet.Models.ForecastModule;
using Xunit;

namespace AddinLibrary.Tests
{
    public class FormulaParserTests
    {
        [Fact]
        public void ParseFormula_SplitsTopLevelParameters()
        {
            var (fn, ps) = FormulaParser.ParseFormula("=DR.GET(\"rev\", SUM(A1,B2), $C$3)");
            Assert.Equal("DR.GET", fn);
            Assert.Equal(new[] { "\"rev\"", "SUM(A1,B2)", "$C$3" }, ps);
        }

        [Fact]
        public void IsFormulaBalanced_CountsParentheses()
        {
            Assert.True(FormulaParser.IsFormulaBalanced("=A(B(1),2)"));
            Assert.True(FormulaParser.IsFormulaBalanced("=A(B(1),2)", 2));
            Assert.False(FormulaParser.IsFormulaBalanced("=A(B(1),2)", 1));
            Assert.False(FormulaParser.IsFormulaBalanced("=A(B(1,2)"));
        }
    }

    public class DrFunctionsHelperTests
    {
        [Fact]
        public void RecognizesDrGetFunctionsOnly()
        {
            Assert.True(DrFunctionsHelper.IsDrFunction("=1+DR.YTD(\"Sales\",B2)"));
            Assert.False(DrFunctionsHelper.IsDrFunction("=SUM(A1)"));
            Assert.False(DrFunctionsHelper.IsDrFunction("=DR.GETSLIDE(1)"));
            Assert.False(DrFunctionsHelper.IsDrFunction(null));
        }

        [Fact]
        public void GetDrFunctionsWithParams_YieldsEachCallAndItsArgument()
        {
            var found = DrFunctionsHelper.GetDrFunctionsWithParams("=DR.GET(A1)+SUM(B2)+DR.QTD(D4)").ToList();
            Assert.Equal(new[] { "DR.GET(A1)", "A1", "DR.QTD(D4)", "D4" }, found);
        }

        [Fact]
        public void GetDateValues_ReadsKnownFormatsAndOaNumbers()
        {
            Assert.Equal(new DateTime(2024, 1, 15), DrFunctionsHelper.GetDateValues("1/15/2024", null));
            Assert.Equal(new DateTime(2024, 3, 1), DrFunctionsHelper.GetDateValues("Mar 2024", null));
            Assert.Equal(new DateTime(2024, 1, 15), DrFunctionsHelper.GetDateValues("45306", null));
            Assert.Equal(new DateTime(2024, 1, 15), DrFunctionsHelper.GetDateValues("2024-01-15", "yyyy-MM-dd"));
            Assert.Null(DrFunctionsHelper.GetDateValues("1/15/2024", "yyyy-MM-dd"));
            Assert.Null(DrFunctionsHelper.GetDateValues("not a date", null));
        }

        [Fact]
        public void SentinelResults()
        {
            Assert.True(DrFunctionsHelper.IsMissing("Missing"));
            Assert.False(DrFunctionsHelper.IsMissing("missing"));
            Assert.True(DrFunctionsHelper.IsServerError(DrFunctionsHelper.ServerError));
            Assert.False(DrFunctionsHelper.IsServerError(42));
        }
    }

    public class ForecastModuleFunctionParserTests
    {
        private readonly ForecastModuleFunctionParser _parser = new ForecastModuleFunctionParser();

        [Fact]
        public void ParseFunction_ReadsNameAndParamPairsWithValueKinds()
        {
            var f = _parser.ParseFunction("=DR.FORECAST(Growth,rate,$B5,base,C$3,fixed,A1,dangling)");
            Assert.Equal("DR.FORECAST", f.Formula);
            Assert.Equal("Growth", f.FunctionName);
            Assert.Equal(new[] { "rate", "base", "fixed" }, f.Params.Select(p => p.Param));
            Assert.Equal(new[] { "columnNameRange", "rowNameRange", "value" }, f.Params.Select(p => p.ParamValue.FormulaParamValueKind));
            Assert.Equal("$B5", f.Params[0].ParamValue.Value);
        }

        [Fact]
        public void ParseFunction_WithoutArgumentsGivesNull()
        {
            Assert.Null(_parser.ParseFunction("=A1"));
            Assert.Null(_parser.ParseFunction("=DR.FORECAST()"));
        }

        [Fact]
        public void GetFunction_BuildsTextAndAppliesOverrides()
        {
            var model = new ForecastModuleFunction
            {
                Formula = "=DR.FORECAST",
                FunctionName = "Growth",
                Params = new List<FormulaParamAndValue>
                {
                    new FormulaParamAndValue { Param = "rate", ParamValue = new FormulaParamValue { Value = "0.1" } },
                    new FormulaParamAndValue { Param = "base", ParamValue = null },
                }
            };
            Assert.Equal("=DR.FORECAST(Growth,rate,0.1,base,)", _parser.GetFunction(model));
            Assert.Equal("DR.FORECAST(Growth,rate,$B5,base,)",
                _parser.GetFunction(model, new Dictionary<string, string> { ["rate"] = "$B5" }, normalize: true));
        }

        [Fact]
        public void NormalizesParamsAndFormulas()
        {
            Assert.Equal("Net_Sales", _parser.NormalizeParamForNameRange("\"[Net Sales]\""));
            Assert.Equal("X(1)", _parser.NormalizeFormula("=@X(1)"));
            Assert.Equal("X(1)", _parser.NormalizeFormula("=X(1)"));
        }

        [Fact]
        public void RepresentationCompare_IgnoresRelativeRefsPrefixesAndOwnSheet()
        {
            Assert.Equal("SUM(<C><R>,$B$2)", _parser.CanonicalizeFormulaForRepresentationCompare("=_xlfn.SUM(Data!A1,$B$2)", "Data"));
            Assert.True(_parser.AreFormulasRepresentationEquivalent("=Data!A1+$B$2", "=@C7+$B$2", "Data"));
            Assert.False(_parser.AreFormulasRepresentationEquivalent("=Other!A1+1", "=C7+1", "Data"));
            Assert.False(_parser.AreFormulasRepresentationEquivalent("=\"A1\"", "=\"C7\""));
        }
    }
}

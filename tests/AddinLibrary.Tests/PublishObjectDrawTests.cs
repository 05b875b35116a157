using System.Linq;
using AddinInterfaces.Draw;
using AddinInterfaces.Models;
using ExcelExtensions;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace AddinLibrary.Tests
{
    /// <summary>AddinInterfaces publish objects (a range or a chart marked for publishing) as the add-in creates, finds, moves and removes them.</summary>
    public class PublishObjectDrawTests
    {
        private readonly DrawHost _host = new DrawHost();

        [Fact]
        public void RangeIsPublishedFoundRedrawnMovedAndRemoved()
        {
            var sheet = _host.Sheet;
            string name = PublishObjectDraw.Create(_host.Context, new SelectedRange(sheet.Range["B2:C4"]));

            Assert.Matches("^DR_PUBv2__[0-9]+$", name);
            string start = name.Replace("DR_PUBv2_", "DR_START_PUBv2_"), end = name.Replace("DR_PUBv2_", "DR_END_PUBv2_");
            Assert.Equal(("=Sheet1!$B$2:$C$4", "=Sheet1!$B$2", "=Sheet1!$C$4"), (_host.RefersTo(name), _host.RefersTo(start), _host.RefersTo(end)));
            var item = Assert.Single(PublishObjectDraw.GetObjects(_host.Context));
            Assert.Equal((name, PublishSelectorType.range, "Sheet1", "$B$2:$C$4"), (item.Name, item.Type, item.Sheet, item.Address));
            Assert.Equal(name, Assert.Single(PublishObjectDraw.GetAllPublishedItems(_host.Context, "Sheet1")).Name);
            Assert.Empty(PublishObjectDraw.GetAllPublishedItems(_host.Context, "Other"));
            Assert.Empty(PublishObjectDraw.GetLocalSheetPublishedItems(_host.Context));
            // an object that is published already keeps its name
            Assert.Equal(name, PublishObjectDraw.Create(_host.Context, new SelectedRange(sheet.Range["B2:C4"])));

            // a cell inserted in column B moves the start marker but not the name: redraw spans the markers again
            sheet.Range["B2"].Insert(XlInsertShiftDirection.xlShiftDown);
            PublishObjectDraw.Redraw(_host.Context);
            Assert.Equal("=Sheet1!$B$3:$C$4", _host.RefersTo(name));

            Assert.True(PublishObjectDraw.Update(_host.Context, item, new SelectedRange(sheet.Range["E5:F6"])));
            Assert.Equal(("=Sheet1!$E$5:$F$6", "=Sheet1!$E$5", "=Sheet1!$F$6"), (_host.RefersTo(name), _host.RefersTo(start), _host.RefersTo(end)));

            Assert.True(PublishObjectDraw.Delete(_host.Context, PublishObjectDraw.GetObjects(_host.Context).Single()));
            Assert.Empty(_host.AllNames());
        }

        [Fact]
        public void ChartIsPublishedByItsNameAndUnpublishedByRenaming()
        {
            var chartObject = ((ChartObjects)_host.Sheet.ChartObjects()).Add(10, 10, 200, 100);
            chartObject.Chart.HasTitle = true;
            chartObject.Chart.ChartTitle.Text = "Revenue";

            string name = PublishObjectDraw.Create(_host.Context, new SelectedChart(chartObject.Chart));

            Assert.Equal(name, chartObject.Name);
            var item = Assert.Single(PublishObjectDraw.GetObjects(_host.Context));
            Assert.Equal((name, PublishSelectorType.chart, "Sheet1", "Revenue"), (item.Name, item.Type, item.Sheet, item.Address));
            Assert.Empty(_host.AllNames());

            Assert.True(PublishObjectDraw.Delete(_host.Context, item));
            Assert.Equal("Chart", chartObject.Name);
            Assert.Empty(PublishObjectDraw.GetObjects(_host.Context));
        }

        [Fact]
        public void UnnamableSelectionIsNotPublishedAndBrokenNamesAreSkipped()
        {
            Assert.Equal("", PublishObjectDraw.Create(_host.Context, new SelectedRange(null)));
            _host.Book.Names.Add("DR_PUBv2__1", "=Sheet1!$A$1");
            _host.Book.Names.Add("DR_PUBv2__2", "=42");
            _host.Sheet.Names.Add("DR_PUBv2__3", _host.Sheet.Range["A2"]);

            Assert.Equal(new[] { "DR_PUBv2__1", "Sheet1!DR_PUBv2__3" }, PublishObjectDraw.GetObjects(_host.Context).Select(i => i.Name));
            Assert.Equal(new[] { "DR_PUBv2__1" }, PublishObjectDraw.GetAllPublishedItems(_host.Context).Select(i => i.Name));
            Assert.Equal(("Sheet1!DR_PUBv2__3", "$A$2"), PublishObjectDraw.GetLocalSheetPublishedItems(_host.Context).Select(i => (i.Name, i.Address)).Single());
        }
    }
}

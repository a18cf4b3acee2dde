// Stand-in for SciChart's line series: which data series is shown, on which Y axis and in which
// colour.
using System.Windows.Media;
using Abt.Controls.SciChart.Model.DataSeries;

namespace Abt.Controls.SciChart.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        string Name { get; set; }
        IDataSeries DataSeries { get; set; }
        string YAxisId { get; set; }
        Color SeriesColor { get; set; }
    }

    public class FastLineRenderableSeries : IRenderableSeries
    {
        public string Name { get; set; }
        public IDataSeries DataSeries { get; set; }
        public string YAxisId { get; set; }
        public Color SeriesColor { get; set; }
        public int StrokeThickness { get; set; } = 1;
    }
}

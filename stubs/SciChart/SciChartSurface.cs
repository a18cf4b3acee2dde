// Stand-in for SciChart's chart surface: a control that holds the X axis, the Y axes, the
// series and the modifiers it is given, and hands itself to its axes for their ranges. It draws
// nothing.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Markup;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals.RenderableSeries")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.ChartModifiers")]

namespace Abt.Controls.SciChart.Visuals
{
    public class SciChartSurface : Control
    {
        private IAxis _xAxis;

        public IAxis XAxis
        {
            get
            {
                return _xAxis;
            }
            set
            {
                _xAxis = value;
                Attach(value);
            }
        }

        public AxisCollection YAxes { get; } = new AxisCollection();

        public ObservableCollection<IRenderableSeries> RenderableSeries { get; } = new ObservableCollection<IRenderableSeries>();

        public ChartModifierBase ChartModifier { get; set; }

        public SciChartSurface()
        {
            YAxes.CollectionChanged += YAxes_CollectionChanged;
        }

        private void YAxes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (IAxis axis in e.NewItems)
                {
                    Attach(axis);
                }
            }
        }

        private void Attach(IAxis axis)
        {
            AxisBase axisBase = axis as AxisBase;
            if (axisBase != null)
            {
                axisBase.ParentSurface = this;
            }
        }
    }
}

// Stand-in for SciChart's chart modifiers (zoom and pan by mouse): the surface keeps those it is
// given; without a renderer they have nothing to act on.
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace Abt.Controls.SciChart.ChartModifiers
{
    public abstract class ChartModifierBase
    {
        public string Name { get; set; }
    }

    [ContentProperty("ChildModifiers")]
    public class ModifierGroup : ChartModifierBase
    {
        public ObservableCollection<ChartModifierBase> ChildModifiers { get; } = new ObservableCollection<ChartModifierBase>();
    }

    public class ZoomPanModifier : ChartModifierBase
    {
    }

    public class RubberBandXyZoomModifier : ChartModifierBase
    {
    }

    public class MouseWheelZoomModifier : ChartModifierBase
    {
    }

    public class ZoomExtentsModifier : ChartModifierBase
    {
    }
}

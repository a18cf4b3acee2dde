/*
 * A panel that reports the whole available size when measured and the whole final size when
 * arranged, without touching its children.
 */
using System.Windows.Controls;

namespace EldeTra.DataView
{
    public class MyPanel : Panel
    {
        #region Override
        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)//- Sets desired Size
        {
            return availableSize;
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            return finalSize;
        }
        #endregion
    }


}

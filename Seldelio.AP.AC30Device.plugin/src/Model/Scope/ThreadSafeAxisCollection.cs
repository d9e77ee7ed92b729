using System.Windows;
using SciChart.Charting.Visuals.Axes;

namespace Seldelio.AP.AC30Device.plugin.Model.Scope
{
    /// <summary>
    /// The scope chart's Y axes. Axes are added and removed on the UI thread, wherever the change
    /// comes from, because the chart surface bound to the collection is a UI element.
    /// </summary>
    public class ThreadSafeAxisCollection : AxisCollection
    {
        protected override void InsertItem(int index, AxisBase item)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() => base.InsertItem(index, item));
            }
            else
            {
                base.InsertItem(index, item);
            }
        }

        protected override void RemoveItem(int index)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() => base.RemoveItem(index));
            }
            else
            {
                base.RemoveItem(index);
            }
        }
    }
}

using SciChart.Charting.ViewportManagers;

namespace Seldelio.AP.AC30Device.plugin.Model.Scope
{
    /// <summary>
    /// The scope chart's viewport manager. It zooms the shared time axis only; each channel's Y
    /// axis is ranged by the view model from the channel's auto-zoom, minimum and maximum.
    /// </summary>
    public class CustomViewPortManager : DefaultViewportManager
    {
    }
}

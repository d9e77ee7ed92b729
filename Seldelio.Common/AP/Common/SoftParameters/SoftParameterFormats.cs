namespace Seldelio.AP.Common.SoftParameters
{
    /// <summary>
    /// How a soft parameter's value is shown.
    /// </summary>
    public enum ValueFormat
    {
    }

    /// <summary>
    /// How a soft parameter's time value is shown.
    /// </summary>
    public enum TimeFormat
    {
    }
}

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Use to determine how a particular instance in a project should be found - either by name or by type.
    /// </summary>
    public enum FindInstanceBy
    {
        InstanceName,
        InstanceType
    }
}

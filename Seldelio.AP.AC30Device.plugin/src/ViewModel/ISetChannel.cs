namespace Seldelio.AP.AC30Device.plugin.ViewModel
{
    /// <summary>
    /// Interface that defines the method to set the parameter tag and channel number
    /// </summary>
    public interface ISetChannel
    {
        /// <summary>
        /// Method that sets the parameter tag and channel number
        /// </summary>
        /// <param name="parameterTag">Parameter Tag</param>
        /// <param name="channelNo">Channel Number of the parameter</param>
        void SetParameterTagOnChannel(int parameterTag, int channelNo);
    }
}

/*
 * A value converter that ignores its input bytes and always returns the object it was constructed
 * with, so every conversion through it yields the same fixed value.
 */
using Seldelio.AP.Common.AC30CloneFile;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CloneFile
{
    class DefaultParameterValueConverter : IParameterValueConverter
    {
        private object returnValue;
        public DefaultParameterValueConverter(object returnValue)
        {
            this.returnValue = returnValue;
        }
        public object BytesToObjectValue(byte[] bytes)
        {
            return returnValue;
        }
    }
}

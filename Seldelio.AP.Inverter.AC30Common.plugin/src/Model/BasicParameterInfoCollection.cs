using Seldelio.AP.Inverter.AC30Common.plugin.Model.Factories;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Seldelio.AP.Common;
using _3S.CoDeSys.DeviceObject;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Collection of IBasicParameterInfo
    /// </summary>
    public class BasicParameterInfoCollection : List<IBasicParameterInfo>
    {
        BasicParameterInfoFactory basicParameterInfoFactory;

        public BasicParameterInfoCollection(IDeviceObject device)
            : base()
        {
            basicParameterInfoFactory = new BasicParameterInfoFactory(device);
        }

        /// <summary>
        /// Adds the parameter only when the factory returns info for the tag; an unknown tag is
        /// silently skipped.
        /// </summary>
        public  void Add(uint parameterTag)
        {
            IBasicParameterInfo bpi = this.basicParameterInfoFactory.GetParameterInfo(parameterTag);
            if (bpi != null)
            {
                this.Add(bpi);
            }
        }

        /// <summary>
        /// The cast assumes the factory always hands back a BasicParameterInfo; any other
        /// implementation throws here.
        /// </summary>
        public void Add(uint parameterTag, string fallBackMessage)
        {
            IBasicParameterInfo bpi = this.basicParameterInfoFactory.GetParameterInfo(parameterTag);
            if (bpi != null)
            {
                ((BasicParameterInfo)bpi).FallBackMessage = fallBackMessage;
                this.Add(bpi);
            }
        }

        public void Add(uint parameterTag, bool isIpAddress)
        {
            IBasicParameterInfo bpi = this.basicParameterInfoFactory.GetParameterInfo(parameterTag,isIpAddress);
            if (bpi != null)
            {
                this.Add(bpi);
            }
        }

        /// <summary>
        /// Returns an empty string both when the tag is absent and when the lookup throws, so
        /// callers cannot tell the two apart.
        /// </summary>
        internal string GetValue(int parameterTag)
        {
            
            string strValue = string.Empty;
            try
            {
                IBasicParameterInfo param = null;
                // With duplicate tags in the list, only the first entry added is read.
                param = this.Where(p=>p.ParameterId==parameterTag).FirstOrDefault();
                if (param != null)
                {
                    strValue = param.Value;
                }
            }
            catch
            {
            }
            return strValue;
        }

        /// <summary>
        /// Returns an empty array rather than null when the tag is not found or the lookup fails.
        /// </summary>
        internal byte[] GetRawValue(int parameterTag)
        {
         
            byte[] value ={};
            try
            {
                IBasicParameterInfo param = null;
                param = this.Where(p => p.ParameterId == parameterTag).FirstOrDefault();
                if (param != null)
                {
                    value = param.RawValue;
                }
            }
            catch
            {
            }
            return value;
        }
    }
}

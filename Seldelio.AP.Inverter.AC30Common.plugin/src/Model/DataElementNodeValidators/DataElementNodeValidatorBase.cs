using System;
using System.Globalization;
using _3S.CoDeSys.Compression.Checksums;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.DataElementNodeValidators
{
	public abstract class DataElementNodeValidatorBase
	{
		protected IDataElement2 dataElement;
		protected NumberStyles styles;
		public String RangeStringFormat => rangeStringFormat;
		/// <summary>
		/// A fixed culture makes parsing independent of the machine's regional settings.
		/// </summary>
		protected CultureInfo provider = new CultureInfo("en-GB");
		protected string rangeStringFormat = "{0} {1} ---> {2}";

		protected DataElementNodeValidatorBase(IDataElement2 dataElement)
		{
			this.dataElement = dataElement;
			styles = NumberStyles.Any;
		}

		public virtual object GetPreparedOnlineValueForReading(object value)
		{
			return value;
		}

		public virtual object GetPreparedOnlineValueForWriting(object value)
		{
			return value;
		}

		public virtual UInt32 ParameterSignatureInTool(IDataElementNode5 node)
		{
			return 0;
		}

		public virtual object Simplify(object value)
		{
			return value;
		}

		/// <summary>
		/// The result is the unsigned 32-bit CRC of the whole buffer, so byte order and content
		/// decide the signature.
		/// </summary>
		protected UInt32 CalculateSignatureUsingCrc32(byte[] bytes)
		{
			Crc32 crc32 = new Crc32();
			crc32.Reset();
			crc32.Update(bytes);

			return (UInt32)crc32.Value;
		}
	}
}

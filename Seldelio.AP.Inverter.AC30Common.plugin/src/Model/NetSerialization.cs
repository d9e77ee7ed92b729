using System;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.IO;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    class NetSerialization
    {
        /// <summary>
        /// Returns null when the fragment cannot be deserialised into the given type. Every
        /// exception is swallowed, so callers need to check for null.
        /// </summary>
        public static object Deserialize(Type type, XElement xmlFragment)
        {
            object result = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(type);
                System.Xml.XmlReader reader = xmlFragment.CreateReader();
                result = serializer.Deserialize(reader);
            }
            catch
            { }
            return result;
        }
        /// <summary>
        /// Overwrites the file. Failures, including a failed open, are swallowed without any signal
        /// to the caller.
        /// </summary>
        public static void SerializeToFile(Type type, object obj, string filename)
        {
            try
            {
                XmlSerializer writer = new XmlSerializer(type);
                TextWriter file = new StreamWriter(filename);
                try
                {
                    writer.Serialize(file, obj);
                    file.Flush();
                }
                finally
                {
                    file.Close();
                }
            }
            catch
            { }
        }
    }
}

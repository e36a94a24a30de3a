using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

namespace HomeMedia_Main
{
    /// <summary>
    /// Reads JSON text into [DataContract] classes (DataContractJsonSerializer).
    /// </summary>
    public class JsonObjectSerializer
    {
        /// <summary>
        /// The object the JSON text describes; null when the text is empty or is not JSON of that
        /// shape.
        /// </summary>
        public T Deserialize<T>(string json) where T : class
        {
            if (String.IsNullOrWhiteSpace(json))
                return null;
            try
            {
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    return new DataContractJsonSerializer(typeof(T)).ReadObject(stream) as T;
                }
            }
            catch (Exception ex) when (ex is SerializationException || ex is XmlException || ex is FormatException || ex is InvalidCastException)
            {
                return null;
            }
        }
    }
}

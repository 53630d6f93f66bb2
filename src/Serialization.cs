/*
 * Generic base class that gives a type JSON and XML round trips. Static FromJson and FromXml build
 * a T from text. The instance methods write the object out as compact or indented JSON through
 * Newtonsoft.Json, or as XML through XmlStringSerializer.
 */
using Newtonsoft.Json;
using System.IO;

namespace Evritra.Voice.Utilities.Addin
{
    public abstract class Serialization<T>
    {
        public static T FromJson(string jsonPayload)
        {
            using (JsonReader jReader = new JsonTextReader(new StringReader(jsonPayload)))
            {
                return new JsonSerializer().Deserialize<T>(jReader);
            }
        }

        public static T FromXml(string payload)
        {
            return XmlStringSerializer.Deserialize<T>(payload);
        }

        /// <summary>
        /// The serializer is given this without a declared type, so members of the derived class
        /// are written as well.
        /// </summary>
        public string ToJson()
        {
            var output = new StringWriter();
            using (new JsonTextWriter(output))
            {
                new JsonSerializer().Serialize(output, this);
            }
            return output.ToString();
        }

        /// <summary>
        /// Same as ToJson but more readable in text editors as it has white spaces.
        /// </summary>
        /// <returns></returns>
        public string ToIntentedJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public string ToXml()
        {
            return XmlStringSerializer.Serialize(this);
        }
    }
}

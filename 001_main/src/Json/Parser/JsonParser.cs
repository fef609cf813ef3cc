/*
 * Converts objects to and from JSON with DataContractJsonSerializer; Serialize returns UTF-8 text,
 * and Deserialize reads a string back into the requested type.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace QtsHttp.Json.Parser
{
    class JsonParser
    {
        public static string Serialize<T>(T obj)
        {
            MemoryStream stream = new MemoryStream();
            // Uses the runtime type of obj, so a null obj throws here.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            serializer.WriteObject(stream, obj);
            byte[] bytes = stream.ToArray();
            string result = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            stream.Dispose();
            return result;
        }

        public static T Deserialize<T>(string json)
        {
            // T needs a public parameterless constructor; this instance only supplies the type and
            // is then replaced.
            T obj = global::System.Activator.CreateInstance<T>();
            // The string is encoded as UTF-16, which the JSON reader detects from the bytes.
            MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json));
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            obj = (T)serializer.ReadObject(ms);
            ms.Dispose();
            return obj;
        }


    }
}

/*
 * Converts a value of type T to and from JSON with DataContractJsonSerializer, creating a new
 * serializer on each call; FromJson turns the string into UTF-8 bytes before reading an object
 * back.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace lorderio.mpos.framework.modifiers
{
    public static class JsonBuilder<T>
    {
        public static string ToJson(T objectInstance)
        {
            MemoryStream stream = new MemoryStream();
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            serializer.WriteObject(stream, objectInstance);
            // Rewind after writing, otherwise ReadToEnd starts at the end of the stream and
            // returns an empty string.
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream);
            return sr.ReadToEnd();
        }

        public static T FromJson(string jsonData)
        {
            byte[] byteArray = Encoding.UTF8.GetBytes(jsonData);
            MemoryStream stream = new MemoryStream(byteArray);
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            
            return (T)serializer.ReadObject(stream);
        }
    }
}

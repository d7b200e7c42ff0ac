using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace WebPrintAgent.Infrastructure
{
    /// <summary>
    /// JSON through DataContractJsonSerializer, UTF-8; every model is a [DataContract].
    /// </summary>
    public static class JsonHelper
    {
        public static string Serialize<T>(T value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T Deserialize<T>(string json)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json ?? string.Empty)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}

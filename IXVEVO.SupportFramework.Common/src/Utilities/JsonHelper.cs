/*
 * Turns a data-contract object of type T into JSON text, or reads one back from a stream. Each
 * call builds its own DataContractJsonSerializer for typeof(T).
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>JSON text of data contracts, through DataContractJsonSerializer (UTF-8).</summary>
    public static class JsonHelper
    {
        public static string JsonSerializer<T>(T t)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, t);
                // The serializer has written UTF-8 bytes into the memory stream. ToArray copies
                // out all of them, whatever the stream's position, so they decode as one string.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static T JsonDeserialize<T>(Stream stream)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            return (T)serializer.ReadObject(stream);
        }
    }
}

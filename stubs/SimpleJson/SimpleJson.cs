// Stands in for the part of the SimpleJson library that src/SimpleJson does not vendor: the
// serializer entry points, handing on to DataContractJsonSerializer so [DataContract] and
// [DataMember(Name)] give the wire names.
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace SimpleJson
{
    public static class SimpleJson
    {
        public static string SerializeObject(object json)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(json.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, json);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T DeserializeObject<T>(string json)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}

namespace SimpleJson.Reflection
{
    /// <summary>
    /// The reflection cache that MemberMapLoader fills.
    /// </summary>
    public class SafeDictionary<TKey, TValue>
    {
    }

    public class CacheResolver
    {
        public class MemberMap
        {
        }
    }
}

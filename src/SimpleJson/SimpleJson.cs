/*
 * Declares a pluggable JSON object conversion strategy, plus delegate shapes for member get, set
 * and map loading.
 */
using System;

namespace SimpleJson
{
    public interface IJsonSerializerStrategy
    {
        bool SerializeNonPrimitiveObject(object input, out object output);

        object DeserializeObject(object value, Type type);
    }
}

namespace SimpleJson.Reflection
{
    public delegate object GetHandler(object source);

    public delegate void SetHandler(object source, object value);

    /// <summary>
    /// Receives the type and a string-keyed map to fill.
    /// </summary>
    public delegate void MemberMapLoader(Type type, SafeDictionary<string, CacheResolver.MemberMap> memberMaps);
}

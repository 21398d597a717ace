using Newtonsoft.Json;

namespace Assets.Scripts.Core.Serialization
{
    /// <summary>
    /// JSON on Json.NET: [DataContract]/[DataMember] decide what is written, and private
    /// [JsonConstructor]s are used to read. Dictionary keys go through their ToString and back
    /// through their conversion from string.
    /// </summary>
    public static class Serializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        };

        public static T JsonDeserialize<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        public static string JsonStringify(this object value, bool prettyPrint = false)
        {
            return JsonConvert.SerializeObject(value, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }
    }
}

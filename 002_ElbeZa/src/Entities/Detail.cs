/*
 * Immutable id and name pair, set only through its constructor and serialized under the JSON keys
 * id and nazwa.
 */
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class Detail
    {
        [JsonProperty("id")]
        public int Id { get; }
        [JsonProperty("nazwa")]
        public string Name { get; }

        public Detail(int id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}

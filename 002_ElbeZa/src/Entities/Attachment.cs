/*
 * JSON-mapped attachment record: Id reads key "id" and FileName reads key "nazwa".
 */
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class Attachment
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("nazwa")]
        public string FileName { get; set; }

    }
}

/*
 * Describes a stored picture by id, file name, a date kept as plain text and a PointD position,
 * serialized as id, name, date and position.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class Picture
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string FileName { get; set; }

        /// <summary>
        /// A public field rather than a property; Newtonsoft still maps it, and the text passes
        /// through unparsed.
        /// </summary>
        [JsonProperty("date")]
        public string DateTime;

        [JsonProperty("position")]
        public PointD Position { get; set; }

        public Picture(int id, string fileName, string dateTime, PointD position)
        {
            Id = id;
            FileName = fileName;
            DateTime = dateTime;
            Position = position;
        }
    }
}

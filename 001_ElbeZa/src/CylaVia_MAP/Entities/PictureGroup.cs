/*
 * Picture-group GeoJSON types. Each feature's properties hold a fixed layer "picture", the photo
 * list, and a name built from the photo count, so three photos give "Grupa zdjęć (3)". Pictures
 * must be set before Name is read.
 */
using Newtonsoft.Json;
using ElbeZa.Entities;
using System.Collections.Generic;

namespace CylaVia_MAP.Entities
{
    public class PictureGroupGeoJSON : GeoJSON
    {
    }

    public class PictureGroupFeature : Feature
    {
        [JsonProperty("properties", Order = 4)]
        public PictureGroupProperties pictureGroupProperties { get; set; }
    }

    public class PictureGroupProperties
    {
        [JsonProperty("layer")]
        public string Layer { get { return "picture"; } }

        [JsonProperty("name")]
        public string Name { get { return GetName(); } }

        [JsonProperty("photos")]
        public List<Picture> Pictures { get; set; }

        private string GetName()
        {
            return $"Grupa zdjęć ({Pictures.Count})";
        }
    }
}

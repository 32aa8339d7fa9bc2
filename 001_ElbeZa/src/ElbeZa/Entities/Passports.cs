/*
 * Represents one page of passports as JSON: the start offset, the total count and the passports
 * themselves. The constructor yields an empty page with zeroed counters and a ready list, so Add
 * can append at once.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class Passports
    {
        [JsonProperty("start")]
        public int Start
        {
            get;
            set;
        }

        [JsonProperty("total")]
        public int Total
        {
            get;
            set;
        }

        [JsonProperty("paszporty")]
        public List<Passport> PassportList
        {
            get;
            set;
        }

        public Passports()
        {
            this.Start = 0;
            this.Total = 0;
            this.PassportList = new List<Passport>();
        }

        /// <summary>
        /// Only appends; Start and Total are left unchanged, so callers set them separately. The
        /// Passport constructor receives an empty string right after information.
        /// </summary>
        public void Add(int id, string typ, string nr, string name, string information, int passportUnifiedId, double? lon, double? lat, bool hasChild, bool allowOpen, bool allowEdit, bool allowDelete)
        {
            this.PassportList.Add(new Passport(id, typ, nr, name, information, "", passportUnifiedId, lon, lat, hasChild, allowOpen, allowEdit, allowDelete));
        }
    }
}

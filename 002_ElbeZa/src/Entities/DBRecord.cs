using ElbeZa.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Page of records serialized as start, total and objects. Start and Total are null when no
    /// paging is used.
    /// </summary>
    public class DBRecordsEx
    {
        [JsonProperty("start")]
        public int? Start { get; set; }

        [JsonProperty("total")]
        public int? Total { get; set; }

        [JsonProperty("objects")]
        public DBRecords DBRecords;

        public DBRecordsEx()
        {
            Start = null;
            Total = null;
            DBRecords = new DBRecords();
        }
    }

    public class DBRecords : List<DBRecord>
    {
        /// <summary>
        /// Replaces the whole contents with the given records. A null list throws.
        /// </summary>
        public void SetList(List<DBRecord> dbRecordList)
        {
            Clear();
            AddRange(dbRecordList);
        }
    }

    /// <summary>
    /// One row: column name to value, names matched ignoring case (Oracle returns them upper-case).
    /// A NULL column (null or DBNull) reads as missing, so the getters give their default.
    /// </summary>
    public class DBRecord : Dictionary<string, object>
    {
        public DBRecord() : base(StringComparer.OrdinalIgnoreCase) { }

        private object GetValue(string name)
        {
            return TryGetValue(name, out object value) && value != DBNull.Value ? value : null;
        }

        public string GetString(string name, string defaultValue = null)
        {
            object value = GetValue(name);
            return value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public int? GetInt(string name) => ConversionUtils.StringToInt(GetString(name));
        public int GetInt(string name, int defaultValue) => ConversionUtils.StringToInt(GetString(name), defaultValue);
        public bool GetBool(string name) => ConversionUtils.StringToBool(GetString(name));
        public byte GetByte(string name, byte defaultValue) => ConversionUtils.StringToByte(GetString(name), defaultValue);
        public float GetFloat(string name, float defaultValue) => ConversionUtils.StringToFloat(GetString(name), defaultValue);
        public double? GetDouble(string name) => ConversionUtils.StringToDouble(GetString(name));
        public int? GetDelphiColor(string name) => ConversionUtils.StringToDelphiColor(GetString(name));
        public int GetDelphiColor(string name, int defaultValue) => ConversionUtils.StringToDelphiColor(GetString(name), defaultValue);
        public string GetDelphiColorHex(string name) => ConversionUtils.StringToDelphiColorHex(GetString(name));

        /// <summary>
        /// Date as "yyyy-MM-dd HH:mm:ss"; empty when the column is NULL or holds no date.
        /// </summary>
        public string GetDateTimeStr(string name)
        {
            object value = GetValue(name);
            DateTime? dateTime = value is DateTime d ? d : ConversionUtils.StringToDateTime(GetString(name));
            return dateTime.HasValue ? dateTime.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : "";
        }

        /// <summary>
        /// Blob bytes; an empty array when the column is NULL.
        /// </summary>
        public byte[] GetData(string name)
        {
            return GetValue(name) as byte[] ?? Array.Empty<byte>();
        }

        /// <summary>
        /// Blob written zlib-compressed (Delphi ZLib streams); an empty array when the column is NULL.
        /// </summary>
        public byte[] GetDecompressedData(string name)
        {
            byte[] data = GetData(name);
            if (data.Length == 0) return data;
            using var input = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress);
            using var output = new MemoryStream();
            input.CopyTo(output);
            return output.ToArray();
        }

        /// <summary>
        /// The geometry the column holds; a NULL column gives an empty geometry with no point.
        /// </summary>
        public SdoGeometry GetGeom(string name)
        {
            return GetValue(name) as SdoGeometry ?? new SdoGeometry();
        }

        /// <summary>
        /// Bounding box of the coordinates of a WKT text column, e.g. "POLYGON ((14 49, 24 49, 24 55, 14 55, 14 49))"
        /// gives left 14, top 55, right 24, bottom 49; null when the column holds no coordinates.
        /// </summary>
        public Bbox GetBbox(string name)
        {
            string wkt = GetString(name, "");
            int start = wkt.IndexOf('(');
            if (start < 0) return null;
            double left = double.MaxValue, top = double.MinValue, right = double.MinValue, bottom = double.MaxValue;
            foreach (string pair in wkt.Substring(start).Split(','))
            {
                string[] xy = pair.Trim().Trim('(', ')').Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (xy.Length < 2) return null;
                double x = double.Parse(xy[0], CultureInfo.InvariantCulture), y = double.Parse(xy[1], CultureInfo.InvariantCulture);
                left = Math.Min(left, x); right = Math.Max(right, x);
                bottom = Math.Min(bottom, y); top = Math.Max(top, y);
            }
            return new Bbox(left, top, right, bottom);
        }
    }
}

/*
 * Keeps an ordered list of name and value strings, converting typed input to text on the way in
 * and back to typed values on the way out. The Add overloads format ints, bools, floats and
 * colors, and the string overload drops blank values. Lookups scan the list in order and stop at
 * the first matching name, so with duplicate names the earliest entry wins. GetValueDef returns
 * the caller's default when the name is missing or its text does not convert.
 */
using SkiaSharp;
using System.Collections.Generic;
using System.Globalization;
using ElbeZa.Helpers;
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class SchemaElementFeatures
    {
        [JsonProperty("cecha")]
        public List<SchemaElementFeature> schemaElementFeatureList { get; set; }

        public SchemaElementFeatures()
        {
            schemaElementFeatureList = new List<SchemaElementFeature>();
        }

        /// <summary>
        /// Stored under the name kolor as the text that ConversionUtils.IntColorToHex returns for
        /// the value.
        /// </summary>
        public void AddColor(int color)
        {
            schemaElementFeatureList.Add(new SchemaElementFeature() 
            { name = "kolor", value = ConversionUtils.IntColorToHex(color) });
        }

        public void AddFillColor(int color)
        {
            schemaElementFeatureList.Add(new SchemaElementFeature() 
            { name = "kolor_wypelnienia", value = ConversionUtils.IntColorToHex(color) });
        }

        public void Add(string name, int value) 
        {
            schemaElementFeatureList.Add(new SchemaElementFeature() { name = name, value = value.ToString() });
        }

        public void Add(string name, bool value)
        {
            // bool.ToString stores "True" or "False".
            schemaElementFeatureList.Add(new SchemaElementFeature() { name = name, value = value.ToString() });
        }

        public void Add(string name, string value)
        {
            // Values that are empty or whitespace after trimming are not stored, so GetValue later
            // returns an empty string for that name.
            value = value.Trim();
            if(string.IsNullOrEmpty(value))
                return;

            schemaElementFeatureList.Add(new SchemaElementFeature() { name = name, value = value });
        }

        public void Add(string name, float value)
        {
            // Uses the invariant culture with up to four decimals, so 3.14159f becomes "3.1416"
            // and 2f becomes "2", with a dot as separator in every locale.
            schemaElementFeatureList.Add(new SchemaElementFeature() { name = name, value = string.Format(CultureInfo.InvariantCulture, "{0:0.####}", value) });
        }

        public string GetValue(string key)
        {
            foreach(SchemaElementFeature cecha in schemaElementFeatureList)
            {
                if (cecha.name == key)
                    return cecha.value;
            }
            return "";
        }

        /// <summary>
        /// Overload resolution picks this over the generic overload for int defaults.
        /// Convert.ToInt32 parses with the current culture, a null value gives 0, and unparsable
        /// text gives defaultValue.
        /// </summary>
        public int GetValueDef(string key, int defaultValue)
        {
            foreach (SchemaElementFeature cecha in schemaElementFeatureList)
            {
                if (cecha.name == key)
                {
                    try
                    {
                        return Convert.ToInt32(cecha.value);
                    }
                    catch
                    {
                        return defaultValue;
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Parsed with SKColor.Parse, which reads hex color strings; any text it rejects falls back
        /// to defaultValue.
        /// </summary>
        public SKColor GetValueDef(string key, SKColor defaultValue)
        {
            foreach (SchemaElementFeature cecha in schemaElementFeatureList)
            {
                if (cecha.name == key)
                {
                    try
                    {
                        return SKColor.Parse(cecha.value);
                    }
                    catch
                    {
                        return defaultValue;
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// SKColor is handled separately because Convert.ChangeType has no conversion to it. Every
        /// other T goes through ChangeType with the invariant culture, so "1.5" becomes 1.5 for
        /// double; any conversion failure yields defaultValue.
        /// </summary>
        public T GetValueDef<T>(string key, T defaultValue)
        {
            foreach (SchemaElementFeature cecha in schemaElementFeatureList)
            {
                if (cecha.name == key)
                {
                    try
                    {
                        if (typeof(T) == typeof(SKColor))
                            return (T)(object)SKColor.Parse(cecha.value);
                        return (T)Convert.ChangeType(cecha.value, typeof(T), CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        return defaultValue;
                    }
                }
            }
            return defaultValue;
        }
    }

    /// <summary>
    /// One feature entry, a name and its value as text, written to JSON as nazwa and wartosc.
    /// </summary>
    public class SchemaElementFeature
    {
        [JsonProperty("nazwa")]
        public string name { get; set; }

        [JsonProperty("wartosc")]
        public string value { get; set; }
    }
}

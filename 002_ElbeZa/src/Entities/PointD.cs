/*
 * Value point with nullable coordinates, so a default PointD is empty. X and Y read 0 for a
 * missing coordinate, which leaves IsEmpty as the only way to tell unset from zero.
 */
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public struct PointD
    {
        private double? x;
        private double? y;

        public PointD(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        [JsonIgnore]
        public bool IsEmpty
        {
            // True when either coordinate is unset, so setting only X still leaves the point
            // empty.
            get { return !this.x.HasValue || !this.y.HasValue; }
        }

        [JsonProperty("x")]
        public double X
        {
            get
            {
                if (!this.x.HasValue)
                    return 0;
                else
                    return this.x.Value;
            }
            set
            {
                this.x = value;
            }
        }

        [JsonProperty("y")]
        public double Y
        {
            get
            {
                if (!this.y.HasValue)
                    return 0;
                else
                    return this.y.Value;
            }
            set
            {
                this.y = value;
            }
        }

        public double[] ToArray()
        {
            return new[] { X, Y };
        }
    }
}

/*
 * Picture records with a file name, a date string and a position, plus groups of pictures that
 * keep their center at the middle of the pictures' bounding box. Adding a picture recomputes that
 * box over the whole list.
 */
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class Picture
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string FileName { get; set; }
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

    public class PictureGroup
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("center")]
        public PointD Center { get; set; }
        [JsonProperty("pictures")]
        public List<Picture> Pictures { get; set; }

        public PictureGroup() { }

        public PictureGroup(int id, string name, Picture picture)
        {
            Id = id;
            Name = name;
            Center = picture.Position;
            Pictures = new List<Picture>{ picture };
        }

        /// <summary>
        /// The box starts at the new picture and grows over every picture, with Top taking the
        /// largest Y and Bottom the smallest. Example: pictures at (0,0) and (4,2) give Left 0,
        /// Right 4, Top 2 and Bottom 0, so Center is (2,1). This is the box midpoint, not the mean.
        /// </summary>
        public void AddPicture(Picture picture)
        {
            RectangleD rect = new RectangleD(picture.Position.X, picture.Position.Y, picture.Position.X, picture.Position.Y);
            Pictures.Add(picture);
            Pictures.ForEach(p =>
            {
                rect.Left = Math.Min(rect.Left, p.Position.X);
                rect.Top = Math.Max(rect.Top, p.Position.Y);
                rect.Right = Math.Max(rect.Right, p.Position.X);
                rect.Bottom = Math.Min(rect.Bottom, p.Position.Y);
            });
            Center = new PointD((rect.Right + rect.Left) / 2, (rect.Top + rect.Bottom) / 2);
        }
    }
}

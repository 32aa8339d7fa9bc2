/*
 * Groups pictures under one name and keeps Center at the middle of the box spanning all their
 * positions.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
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
            Pictures = new List<Picture> { picture };
        }

        /// <summary>
        /// Center is the midpoint of the bounding box, not the mean. Pictures at (0,0), (4,2) and
        /// (10,0) give left 0, right 10, top 2 and bottom 0, so Center is (5,1), whereas the mean
        /// would be about (4.67,0.67). Pictures must already be set, as the three-argument
        /// constructor does.
        /// </summary>
        public void AddPicture(Picture picture)
        {
            RectangleD centerRectangle = new RectangleD(picture.Position.X, picture.Position.Y, picture.Position.X, picture.Position.Y);
            Pictures.Add(picture);
            Pictures.ForEach(p =>
            {
                centerRectangle.Left = Math.Min(centerRectangle.Left, p.Position.X);
                // Top takes the larger Y and Bottom the smaller, and the seed point is the new
                // picture's own position, which is also in the list.
                centerRectangle.Top = Math.Max(centerRectangle.Top, p.Position.Y);
                centerRectangle.Right = Math.Max(centerRectangle.Right, p.Position.X);
                centerRectangle.Bottom = Math.Min(centerRectangle.Bottom, p.Position.Y);
            });
            Center = new PointD((centerRectangle.Right + centerRectangle.Left) / 2, (centerRectangle.Top + centerRectangle.Bottom) / 2);
        }
    }
}

/*
 * Contract for picture groups, optionally limited to a rectangle, and for SkiaSharp bitmaps and
 * thumbnails that may be null. Adding returns a nullable id, and the last error message can be
 * read.
 */
using ElbeZa.Entities;
using SkiaSharp;
using System.Data.SqlTypes;

namespace ElbeZa.Repositories
{
    public interface IPictureService
    {
        List<PictureGroup> GetPictureGroups(PointD? leftTop = null, PointD? rightBottom = null);
        SKBitmap? GetPicture(int id);
        SKBitmap? GetThumbnail(int id);
        int? AddPicture(string fileName, byte[] data);
        string getErrorMsg();
    }
}

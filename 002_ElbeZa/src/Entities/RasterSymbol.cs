/*
 * Named symbol holding a bitmap decoded from packed one-bit pixel data.
 */
using SkiaSharp;

namespace ElbeZa.Entities
{
    public class RasterSymbol
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public SKBitmap Bitmap { get; set; }

        public RasterSymbol(int id, string name, byte[] data)
        {
            Id = id;
            Name = name;
            Bitmap = CreateBitmap(data);
        }

        /// <summary>
        /// Data shorter than eight bytes gives a null bitmap. Otherwise the first two 16-bit values
        /// are width and height, and the pixel bits start at byte 4.
        /// </summary>
        private SKBitmap? CreateBitmap(byte[] data)
        {
            if (data.Length < 8)
            {
                return null;
            }

            Int32 width = BitConverter.ToInt16(data, 0);
            Int32 height = BitConverter.ToInt16(data, 2);

            SKBitmap bitmap = new SKBitmap(width, height, false);
            int pos = 4;

            for (int y = 0; y < height; y++)
            {
                int x = 0;
                byte b = data[pos];
                // Bits are read high bit first, a set bit painting white and a clear bit
                // transparent. A new byte is taken after every eight pixels and at the end of each
                // row, so each row starts on a byte boundary; for example, width 10 takes two
                // bytes per row.
                while (true)
                {
                    if ((b & 0x80) > 0)
                        bitmap.SetPixel(x, y, SKColors.White);
                    else
                        bitmap.SetPixel(x, y, SKColors.Transparent);
                    b <<= 1;
                    x++;
                    if (x % 8 == 0 || x == width)
                    {
                        pos++;
                        if (x == width)
                            break;
                        b = data[pos];
                    }
                }
            }
            return bitmap;
        }
    }
}

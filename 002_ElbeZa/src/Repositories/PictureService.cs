/*
 * Stores geotagged photos in database tables and serves them back, with GDAL used for image
 * metadata and resizing and SkiaSharp for decoding and drawing. An upload is parsed for EXIF
 * capture time and GPS coordinates, then shrunk to a small JPEG thumbnail, then inserted along
 * with the full image, after which a database procedure regroups all pictures. Reads either list
 * pictures by group, optionally inside a longitude/latitude window, or decode one stored thumbnail
 * or full image by ID. The app configuration decides whether full images live in the DATA column
 * or are reached through EXTERNAL_DATA and an ADD_PICTURE procedure.
 */
using Newtonsoft.Json;
using System.Linq;
using OSGeo.GDAL;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using ElbeZa.Services;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System;
using MaxRev.Gdal.Core;
using System.Globalization;
using SkiaSharp;

namespace ElbeZa.Repositories
{
    public class PictureService : IPictureService
    {
        private readonly IDBService _dbService;
        private readonly IAppConfigService _appConfigService;

        public PictureService(IDBService dbService, IAppConfigService appConfigService)
        {
            _dbService = dbService;
            _appConfigService = appConfigService;

            // GDAL must be set up before any readEXIF or resizeRaster call, so it happens here.
            // Turning GDAL_PAM_ENABLED off stops GDAL from writing auxiliary .aux.xml files next
            // to the datasets it opens.
            GdalBase.ConfigureAll();
            Gdal.AllRegister();
            Gdal.SetConfigOption("GDAL_PAM_ENABLED", "NO");
        }

        public List<PictureGroup> GetPictureGroups(PointD? leftTop = null, PointD? rightBottom = null)
        {
            List<PictureGroup> result = new List<PictureGroup>();
            string whereClause = String.Empty;
            DBParameters dbPars = new DBParameters();
            // The filter is used only when both corners are given; with either one null, every
            // picture with a point is returned.
            if (leftTop != null && rightBottom != null)
            {
                // The window is built from the two corners: leftTop gives the minimum longitude
                // and the maximum latitude, and rightBottom gives the maximum longitude and the
                // minimum latitude.
                dbPars.AddIn("LON_MIN", leftTop.Value.X);
                dbPars.AddIn("LAT_MIN", rightBottom.Value.Y);
                dbPars.AddIn("LON_MAX", rightBottom.Value.X);
                dbPars.AddIn("LAT_MAX", leftTop.Value.Y);
                whereClause = "where GEOM is not NULL and (SDO_FILTER(GEOM, SDO_GEOMETRY(2003, 4326, NULL, SDO_ELEM_INFO_ARRAY(1, 1003, 3), SDO_ORDINATE_ARRAY(:LON_MIN,:LAT_MIN, :LON_MAX,:LAT_MAX)), 'querytype=WINDOW')='TRUE')";
            }
            // Ordering by p.ID keeps pictures within each group in ascending ID order, and groups
            // appear in the order of their first picture.
            string cmdText = "select g.NAME as GROUP_NAME, p.GROUP_ID, p.ID, p.FILE_NAME, p.GEOM, p.DATETIME, p.DATETIME_STRING from FAST_PICTURES p left join FAST_PICTURES_GROUP g on p.GROUP_ID=g.ID " + whereClause + " order by p.ID";
            DBRecords records = _dbService.ExecuteQuery(cmdText, dbPars);
            records.ForEach(record =>
            {
                SdoGeometry sdoGeometry = record.GetGeom("GEOM");
                // Rows whose geometry has no point X and Y are skipped entirely, so they appear in
                // no group.
                if (sdoGeometry.Point != null && sdoGeometry.Point.X != null && sdoGeometry.Point.Y != null)
                {
                    PointD pos = new PointD((double)sdoGeometry.Point.X.Value, (double)sdoGeometry.Point.Y.Value);
                    string dateTime = record.GetDateTimeStr("DATETIME");
                    // The typed DATETIME column is preferred, and the raw EXIF text is the
                    // fallback when no parsed time was stored.
                    if (String.IsNullOrEmpty(dateTime))
                        dateTime = record.GetString("DATETIME_STRING");
                    Picture picture = new Picture(record.GetInt("ID", 0), record.GetString("FILE_NAME"), dateTime, pos);
                    int pictureGroupId = record.GetInt("GROUP_ID", 0);
                    // Groups are matched with a linear search over the list built so far, keyed
                    // only on the GROUP_ID integer.
                    var pictureGroup = result.Find(pictureGroup => pictureGroup.Id == pictureGroupId);
                    if (pictureGroup == null)
                    {
                        pictureGroup = new PictureGroup(pictureGroupId, record.GetString("GROUP_NAME"), picture);
                        result.Add(pictureGroup);
                    }
                    else
                        pictureGroup.AddPicture(picture);
                }
            });
            return result;
        }

        public SKBitmap? GetThumbnail(int id)
        {
            SKBitmap? image = null;
            // The ID is an int, so the concatenated text can only be a number.
            string cmdText = "select THUMBNAIL from FAST_PICTURES where ID = " + id.ToString();
            DBRecords records = _dbService.ExecuteQuery(cmdText);
            if (records.Count > 0)
            {
                byte[] blob = records[0].GetData("THUMBNAIL");
                image = SKBitmap.Decode(blob);
            }
            return image;
        }

        public SKBitmap? GetPicture(int id)
        {
            SKBitmap? image = null;
            string fieldName = "DATA";
            // The alias keeps the column name "DATA" in both cases, so the GetData call below
            // works whichever source is configured.
            if (_appConfigService.GetAppConfig().picturesAsExternalData)
                fieldName = "EXTERNAL_DATA as DATA";
            string cmdText = $"select {fieldName} from FAST_PICTURES where ID = {id}";
            DBRecords records = _dbService.ExecuteQuery(cmdText);
            if (records.Count > 0)
            {
                byte[] blob = records[0].GetData("DATA");
                if (blob.Length == 0)
                {
                    // Stworzenie bitmapy z informacją "Nie można wczytać zdjęcia",
                    // w przypadku gdy plik został wcześniej skasowany poza programem 
                    // (w przypadku gdy zdjęcia są przechowywane w zewnętrznym pliku)
                    image = new SKBitmap(300, 100);
                    // The canvas and paint are disposed at the end of this block, but the bitmap
                    // is not, and it is returned to the caller.
                    using var canvas = new SKCanvas(image);
                    canvas.Clear(SKColors.White);
                    using var paint = new SKPaint();
                    paint.TextSize = 24;
                    paint.Color = SKColors.Black;
                    paint.Typeface = SKTypeface.FromFamilyName("Tahoma");
                    paint.TextAlign = SKTextAlign.Center;
                    // The text is drawn at the centre of the 300x100 bitmap and aligned to centre,
                    // so it sits in the middle.
                    canvas.DrawText("Nie można wczytać zdjęcia", new SKPoint(150, 50), paint);
                }
                else
                    image = SKBitmap.Decode(blob);
            }
            return image;
        }

        public int? AddPicture(string fileName, byte[] data)
        {
            // -1 marks "not stored". It stays -1 if the insert path affects no rows, and that
            // value also blocks the regrouping call below.
            int? id = -1;
            // Odczytanie pozycji GPS
            if (!readEXIF(data, out string dateTimeStr, out double? lon, out double? lat))
                throw new HttpResponseException(getErrorMsg() + Environment.NewLine + "Nie można odczytać z pliku współrzędnych lokalizacji", HttpStatusCode.BadRequest);

            DateTime? dateTime = null;
            // The pattern matches the EXIF timestamp layout. If the text fails to parse, DATETIME
            // is stored as NULL while the raw text still goes into DATETIME_STRING.
            if(DateTime.TryParseExact(dateTimeStr, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedTime))
                dateTime = parsedTime;

            byte[] buf = new byte[] { };
            try
            {
                // The thumbnail is built before anything is written, so a file GDAL cannot
                // translate is rejected without leaving a row behind.
                resizeRaster(data, out buf);
            }
            catch (Exception ex)
            {
                throw new HttpResponseException(getErrorMsg() + Environment.NewLine + "Nie można utworzyć miniaturki." + Environment.NewLine + Utils.ReadFullErrorMessage(ex), HttpStatusCode.BadRequest);
            }

            DBParameters dbPars = new DBParameters();
            dbPars.AddIn("FILE_NAME", fileName);
            dbPars.AddIn("DATA", data);
            dbPars.AddIn("THUMBNAIL", buf);
            // The .Value calls are guarded by the check above, because readEXIF returns true only
            // after both coordinates are parsed.
            dbPars.AddIn("LON", lon.Value);
            dbPars.AddIn("LAT", lat.Value);
            dbPars.AddIn("DATETIME_STRING", dateTimeStr);
            if (dateTime.HasValue)
                dbPars.AddIn("DATETIME", dateTime);
            else
                dbPars.AddIn("DATETIME", DBNull.Value);

            if (_appConfigService.GetAppConfig().picturesAsExternalData)
            {
                dbPars.AddOut("ID", DBParameterType.INTEGER);
                // In this mode the procedure does the insert and returns the new ID through the
                // output parameter.
                DBRecord record = _dbService.ExecuteProcedure("ADD_PICTURE", dbPars, true);
                id = record.GetInt("ID");
            }
            else
            {
                // The point is stored as longitude then latitude in SRID 4326, which matches how
                // GetPictureGroups reads Point.X and Point.Y.
                string cmdText = @"insert into FAST_PICTURES(FILE_NAME, DATA, THUMBNAIL, GEOM, DATETIME, DATETIME_STRING) values(:FILE_NAME, :DATA, :THUMBNAIL, sdo_geometry(2001, 4326, SDO_POINT_TYPE(:LON, :LAT, NULL), NULL, NULL), :DATETIME, :DATETIME_STRING) returning ID into :ID";
                if (_dbService.ExecuteNonQuery(cmdText, dbPars, true, "ID", out int? outId) > 0)
                    id = outId;
            }

            // Automatyczny podział na grupy
            if (id != null && id > -1)
                _dbService.ExecuteNonQuery("begin GROUP_PICTURES; end;");

            return id;
        }

        // Pomocnicza metoda do odczytu współrzędnych z pliku zdjęcia
        private bool readEXIF(byte[] fileData, out string dateTime, out double? lon, out double? lat)
        {
            // The out values are reset first, so a false return leaves an empty date and null
            // coordinates.
            dateTime = "";
            lon = null;
            lat = null;
            // Each call has its own in-memory name, so concurrent uploads never read each other's
            // buffer; it is unlinked once opened, and the dataset closed on return.
            string memoryFile = "/vsimem/memory_file_" + Guid.NewGuid();
            Gdal.FileFromMemBuffer(memoryFile, fileData);
            using Dataset dataset = Gdal.Open(memoryFile, Access.GA_ReadOnly);
            Gdal.Unlink(memoryFile);
            // Non-image or unreadable data makes Open return null, and that is reported as a
            // missing location.
            if (dataset == null)
                return false;
            // The empty domain string selects the default metadata domain, where GDAL exposes EXIF
            // tags.
            dateTime = dataset.GetMetadataItem("EXIF_DateTimeOriginal", "");
            string lonStr = dataset.GetMetadataItem("EXIF_GPSLongitude", "");
            string latStr = dataset.GetMetadataItem("EXIF_GPSLatitude", "");
            if (String.IsNullOrEmpty(lonStr) || String.IsNullOrEmpty(latStr))
                return false;
            if (!ParseGPS(lonStr, out lon))
                return false;
            if (!ParseGPS(latStr, out lat))
                return false;
            return true;
        }

        /// <summary>
        /// Converts degrees, minutes and seconds to decimal degrees. For example, "(50) (30) (36)"
        /// gives 50 + 30/60 + 36/3600 = 50.51.
        /// </summary>
        private bool ParseGPS(string value, out double? result)
        {
            result = null;
            // EXIF GPS values arrive as three bracketed numbers (degrees, minutes, seconds); each
            // call consumes the first bracket left in value, so the order of the three calls
            // matters.
            if (ParseGPSValue(ref value, out double? h) && ParseGPSValue(ref value, out double? m) && ParseGPSValue(ref value, out double? s))
            {
                result = h + m / 60 + s / 3600;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Reads the number between the first "(" and first ")" and cuts that bracketed part out of
        /// value. Both the missing-bracket case (IndexOf returns -1, so Substring throws) and
        /// unparsable text land in the catch and return false.
        /// </summary>
        private bool ParseGPSValue(ref string value, out double? result)
        {
            result = null;
            try
            {
                int pos1 = value.IndexOf("(");
                int pos2 = value.IndexOf(")");
                string val = value.Substring(pos1 + 1, pos2 - pos1 - 1);
                // The invariant culture makes "." the decimal separator whatever the server locale
                // is.
                result = double.Parse(val, CultureInfo.InvariantCulture);
                value = value.Remove(pos1, pos2 - pos1 + 1);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void resizeRaster(byte[] fileDataIn, out byte[] fileDataOut)
        {
            // Each call has its own in-memory name, apart from readEXIF's and from concurrent
            // uploads'. It is unlinked in the finally block even if opening or translating fails.
            string memoryFileIn = "/vsimem/memory_file_In_" + Guid.NewGuid();
            Gdal.FileFromMemBuffer(memoryFileIn, fileDataIn);

            string format = "JPEG";

            try
            {
                using Dataset dataset = Gdal.Open(memoryFileIn, Access.GA_ReadOnly);
                double maxSize = 128;
                int newWidth = 0;
                int newHeight = 0;

                // Taking the smaller ratio makes the shorter side exactly 128 pixels. For example,
                // 4000x3000 gives ratio min(31.25, 23.4375) = 23.4375, which produces 171x128. A
                // 64x64 source gives ratio 0.5 and is enlarged to 128x128.
                double ratio = Math.Min(dataset.RasterXSize / maxSize, dataset.RasterYSize / maxSize);
                newWidth = (int)Math.Round(dataset.RasterXSize / ratio, MidpointRounding.AwayFromZero);
                newHeight = (int)Math.Round(dataset.RasterYSize / ratio, MidpointRounding.AwayFromZero);

                // GDALTranslate writes to a path, so the JPEG goes to a temp file that is read
                // back and then deleted in the inner finally.
                string filePathOut = Path.GetTempFileName();
                try
                {
                    // QUALITY=25 is a JPEG creation option that trades image quality for a small
                    // thumbnail blob.
                    GDALTranslateOptions translateOptions = new GDALTranslateOptions(new[] { "-of", format, "-outsize", newWidth.ToString(), newHeight.ToString(), "-co", "QUALITY=25" });
                    Dataset ds = Gdal.wrapper_GDALTranslate(filePathOut, dataset, translateOptions, callback: null, callback_data: null);

                    using (FileStream fs = new FileStream(filePathOut, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader br = new BinaryReader(fs))
                        {
                            var fileInfo = new System.IO.FileInfo(filePathOut);
                            // The whole file is read in one call, sized from its length on disk.
                            fileDataOut = br.ReadBytes((int)fileInfo.Length);
                            br.Close();
                            fs.Close();
                        }
                    }

                    ds.Dispose();
                }
                finally
                {
                    File.Delete(filePathOut);
                }
            }
            finally
            {
                Gdal.Unlink(memoryFileIn);
            }
        }

        /// <summary>
        /// This sentence is the shared first line of every HttpResponseException that AddPicture
        /// raises.
        /// </summary>
        public string getErrorMsg()
        {
            return "Dodanie zdjęcia nie powiodło się.";
        }
    }
}

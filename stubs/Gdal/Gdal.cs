// Stand-in for the GDAL .NET bindings (OSGeo.OSR, OSGeo.GDAL, MaxRev.Gdal.Core): only the members
// that the project calls, as a thin P/Invoke binding of the GDAL C API in Debian's libgdal32, so
// every transformation and raster operation is GDAL's own.
using System.Runtime.InteropServices;

namespace OSGeo
{
    internal static class Native
    {
        public const string Lib = "libgdal.so.32";

        [DllImport(Lib)] public static extern IntPtr OSRNewSpatialReference(string wkt);
        [DllImport(Lib)] public static extern void OSRDestroySpatialReference(IntPtr srs);
        [DllImport(Lib)] public static extern int OSRImportFromEPSG(IntPtr srs, int code);
        [DllImport(Lib)] public static extern int OSREPSGTreatsAsLatLong(IntPtr srs);
        [DllImport(Lib)] public static extern int OSREPSGTreatsAsNorthingEasting(IntPtr srs);
        [DllImport(Lib)] public static extern IntPtr OCTNewCoordinateTransformation(IntPtr src, IntPtr dst);
        [DllImport(Lib)] public static extern void OCTDestroyCoordinateTransformation(IntPtr ct);
        [DllImport(Lib)] public static extern int OCTTransform(IntPtr ct, int count, double[] x, double[] y, double[] z);
        [DllImport(Lib)] public static extern void GDALAllRegister();
        [DllImport(Lib)] public static extern void CPLSetConfigOption(string key, string value);
        [DllImport(Lib)] public static extern IntPtr CPLGetLastErrorMsg();
        [DllImport(Lib)] public static extern IntPtr VSIFileFromMemBuffer(string name, IntPtr data, ulong length, int takeOwnership);
        [DllImport(Lib)] public static extern int VSIFCloseL(IntPtr file);
        [DllImport(Lib)] public static extern int VSIUnlink(string name);
        [DllImport(Lib)] public static extern IntPtr VSIMalloc(UIntPtr size);
        [DllImport(Lib)] public static extern IntPtr GDALOpen(string name, int access);
        [DllImport(Lib)] public static extern void GDALClose(IntPtr ds);
        [DllImport(Lib)] public static extern int GDALGetRasterXSize(IntPtr ds);
        [DllImport(Lib)] public static extern int GDALGetRasterYSize(IntPtr ds);
        [DllImport(Lib)] public static extern IntPtr GDALGetMetadataItem(IntPtr obj, string name, string domain);
        [DllImport(Lib)] public static extern IntPtr GDALTranslateOptionsNew(string[] args, IntPtr binaryOptions);
        [DllImport(Lib)] public static extern void GDALTranslateOptionsFree(IntPtr options);
        [DllImport(Lib)] public static extern IntPtr GDALTranslate(string dest, IntPtr src, IntPtr options, out int usageError);

        public static string LastError() => Marshal.PtrToStringUTF8(CPLGetLastErrorMsg());
    }
}

namespace OSGeo.OSR
{
    public class SpatialReference : IDisposable
    {
        internal IntPtr Handle;

        public SpatialReference(string wkt)
        {
            Handle = Native.OSRNewSpatialReference(wkt ?? "");
        }

        public int ImportFromEPSG(int code)
        {
            int err = Native.OSRImportFromEPSG(Handle, code);
            if (err != 0)
                throw new ApplicationException(Native.LastError());
            return err;
        }

        public int EPSGTreatsAsLatLong() => Native.OSREPSGTreatsAsLatLong(Handle);

        public int EPSGTreatsAsNorthingEasting() => Native.OSREPSGTreatsAsNorthingEasting(Handle);

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                Native.OSRDestroySpatialReference(Handle);
            Handle = IntPtr.Zero;
        }

        ~SpatialReference() => Dispose();
    }

    public class CoordinateTransformation : IDisposable
    {
        private IntPtr _handle;
        // Keeps both systems alive while the transformation uses them.
        private readonly SpatialReference _src, _dst;

        public CoordinateTransformation(SpatialReference src, SpatialReference dst)
        {
            _src = src;
            _dst = dst;
            _handle = Native.OCTNewCoordinateTransformation(src.Handle, dst.Handle);
            if (_handle == IntPtr.Zero)
                throw new ApplicationException(Native.LastError());
        }

        public void TransformPoint(double[] inout)
        {
            double[] x = { inout[0] }, y = { inout[1] }, z = { inout.Length > 2 ? inout[2] : 0 };
            if (Native.OCTTransform(_handle, 1, x, y, z) == 0)
                throw new ApplicationException(Native.LastError());
            inout[0] = x[0];
            inout[1] = y[0];
            if (inout.Length > 2)
                inout[2] = z[0];
        }

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
                Native.OCTDestroyCoordinateTransformation(_handle);
            _handle = IntPtr.Zero;
        }

        ~CoordinateTransformation() => Dispose();
    }
}

namespace OSGeo.GDAL
{
    public enum Access
    {
        GA_ReadOnly = 0,
        GA_Update = 1
    }

    public delegate int Gdal_ProgressFunc(double complete, IntPtr message, IntPtr data);

    public class Dataset : IDisposable
    {
        private IntPtr _handle;

        internal Dataset(IntPtr handle)
        {
            _handle = handle;
        }

        internal IntPtr Handle => _handle;

        public int RasterXSize => Native.GDALGetRasterXSize(_handle);

        public int RasterYSize => Native.GDALGetRasterYSize(_handle);

        public string GetMetadataItem(string name, string domain) =>
            Marshal.PtrToStringUTF8(Native.GDALGetMetadataItem(_handle, name, domain));

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
                Native.GDALClose(_handle);
            _handle = IntPtr.Zero;
        }

        ~Dataset() => Dispose();
    }

    public class GDALTranslateOptions : IDisposable
    {
        internal IntPtr Handle;

        public GDALTranslateOptions(string[] options)
        {
            // The C API takes a NULL-terminated list.
            Handle = Native.GDALTranslateOptionsNew(options.Append(null).ToArray(), IntPtr.Zero);
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                Native.GDALTranslateOptionsFree(Handle);
            Handle = IntPtr.Zero;
        }

        ~GDALTranslateOptions() => Dispose();
    }

    public static class Gdal
    {
        public static void AllRegister() => Native.GDALAllRegister();

        public static void SetConfigOption(string key, string value) => Native.CPLSetConfigOption(key, value);

        /// <summary>Puts a copy of the bytes into GDAL's memory file system under the name.</summary>
        public static void FileFromMemBuffer(string name, byte[] data)
        {
            IntPtr buffer = Native.VSIMalloc((UIntPtr)Math.Max(data.Length, 1));
            Marshal.Copy(data, 0, buffer, data.Length);
            IntPtr file = Native.VSIFileFromMemBuffer(name, buffer, (ulong)data.Length, 1);
            if (file == IntPtr.Zero)
                throw new ApplicationException(Native.LastError());
            Native.VSIFCloseL(file);
        }

        public static int Unlink(string name) => Native.VSIUnlink(name);

        public static Dataset Open(string name, Access access)
        {
            IntPtr handle = Native.GDALOpen(name, (int)access);
            return handle == IntPtr.Zero ? null : new Dataset(handle);
        }

        /// <summary>
        /// The callback and callback_data arguments are ignored and the usage-error flag is
        /// discarded, so no progress is reported in this stub, whereas GDAL's binding passes the
        /// callback on as the progress function.
        /// </summary>
        public static Dataset wrapper_GDALTranslate(string dest, Dataset src, GDALTranslateOptions options, Gdal_ProgressFunc callback, string callback_data)
        {
            IntPtr handle = Native.GDALTranslate(dest, src.Handle, options.Handle, out _);
            if (handle == IntPtr.Zero)
                throw new ApplicationException(Native.LastError());
            return new Dataset(handle);
        }
    }
}

namespace MaxRev.Gdal.Core
{
    public static class GdalBase
    {
        /// <summary>GDAL's data files come with the system library; this registers its drivers.</summary>
        public static void ConfigureAll() => OSGeo.Native.GDALAllRegister();
    }
}

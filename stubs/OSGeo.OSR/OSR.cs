// Stand-in for GDAL's C# binding (namespace OSGeo.OSR), which is not packaged for these machines.
// Only the members that OGRWrapper calls; each hands on to GDAL's C API in Debian's libgdal32.
using System;
using System.Runtime.InteropServices;

namespace OSGeo.OSR
{
    /// <summary>
    /// Wraps GDAL's spatial-reference and coordinate-transformation C functions in two disposable
    /// classes. Each class owns one native handle, which Dispose or the finalizer frees once. A
    /// transformation is built from the handles of two spatial references.
    /// </summary>
    internal static class Gdal
    {
        internal const string Lib = "libgdal.so.32";

        [DllImport(Lib)] internal static extern IntPtr OSRNewSpatialReference(string wkt);
        [DllImport(Lib)] internal static extern void OSRRelease(IntPtr h);
        [DllImport(Lib)] internal static extern void OSRSetAxisMappingStrategy(IntPtr h, int strategy);
        [DllImport(Lib)] internal static extern int OSRImportFromESRI(IntPtr h, string[] lines);
        [DllImport(Lib)] internal static extern int OSRImportFromMICoordSys(IntPtr h, string coordSys);
        [DllImport(Lib)] internal static extern int OSRSetWellKnownGeogCS(IntPtr h, string name);
        [DllImport(Lib)] internal static extern int OSRSetUTM(IntPtr h, int zone, int north);
        [DllImport(Lib)] internal static extern int OSRMorphToESRI(IntPtr h);
        [DllImport(Lib)] internal static extern int OSRMorphFromESRI(IntPtr h);
        [DllImport(Lib)] internal static extern int OSRExportToWkt(IntPtr h, out IntPtr text);
        [DllImport(Lib)] internal static extern int OSRExportToMICoordSys(IntPtr h, out IntPtr text);
        [DllImport(Lib)] internal static extern void VSIFree(IntPtr p);
        [DllImport(Lib)] internal static extern IntPtr OCTNewCoordinateTransformation(IntPtr src, IntPtr dst);
        [DllImport(Lib)] internal static extern void OCTDestroyCoordinateTransformation(IntPtr h);
        [DllImport(Lib)] internal static extern int OCTTransform(IntPtr h, int count, ref double x, ref double y, ref double z);

        internal static string TakeString(IntPtr p)
        {
            string s = Marshal.PtrToStringAnsi(p);
            VSIFree(p);
            return s;
        }
    }

    public class SpatialReference : IDisposable
    {
        internal IntPtr Handle;

        public SpatialReference(string wkt)
        {
            Handle = Gdal.OSRNewSpatialReference(wkt);
            // Callers pass x = longitude, y = latitude: traditional GIS axis order.
            Gdal.OSRSetAxisMappingStrategy(Handle, 0);
        }

        ~SpatialReference() { Dispose(); }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                Gdal.OSRRelease(Handle);
            Handle = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        public int ImportFromESRI(string[] ppszInput)
        {
            string[] lines = new string[ppszInput.Length + 1];
            ppszInput.CopyTo(lines, 0);
            return Gdal.OSRImportFromESRI(Handle, lines);
        }

        public int ImportFromMICoordSys(string coordSys) { return Gdal.OSRImportFromMICoordSys(Handle, coordSys); }
        public int SetWellKnownGeogCS(string name) { return Gdal.OSRSetWellKnownGeogCS(Handle, name); }
        public int SetUTM(int zone, int north) { return Gdal.OSRSetUTM(Handle, zone, north); }
        public int MorphToESRI() { return Gdal.OSRMorphToESRI(Handle); }
        public int MorphFromESRI() { return Gdal.OSRMorphFromESRI(Handle); }

        public int ExportToWkt(out string text)
        {
            IntPtr p;
            int res = Gdal.OSRExportToWkt(Handle, out p);
            text = Gdal.TakeString(p);
            return res;
        }

        public int ExportToMICoordSys(out string text)
        {
            IntPtr p;
            int res = Gdal.OSRExportToMICoordSys(Handle, out p);
            text = Gdal.TakeString(p);
            return res;
        }
    }

    public class CoordinateTransformation : IDisposable
    {
        private IntPtr _handle;

        public CoordinateTransformation(SpatialReference src, SpatialReference dst)
        {
            _handle = Gdal.OCTNewCoordinateTransformation(src.Handle, dst.Handle);
            if (_handle == IntPtr.Zero)
                throw new ApplicationException("No transformation between these spatial references");
        }

        ~CoordinateTransformation() { Dispose(); }

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
                Gdal.OCTDestroyCoordinateTransformation(_handle);
            _handle = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        public void TransformPoint(double[] argout, double x, double y, double z)
        {
            argout[0] = x;
            argout[1] = y;
            argout[2] = z;
            Gdal.OCTTransform(_handle, 1, ref argout[0], ref argout[1], ref argout[2]);
        }
    }
}

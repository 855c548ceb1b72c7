using System.IO;
using OGRWrapper;
using Xunit;

namespace Tests
{
    public class OGRWrapperTests
    {
        /// <summary>
        /// Transform takes longitude then latitude on a geographic side and returns easting then
        /// northing on a projected one.
        /// </summary>
        static readonly Projection WGS84 = new Projection(CoordSystemEnum.GeographicWGS84);

        [Fact]
        public void Wgs84ToUtm30NorthAndBack()
        {
            Projection utm = new Projection(30, true, DatumEnum.WGS84);
            double x, y, lon, lat;
            // Longitude -3 is the central meridian of UTM zone 30, so the easting is exactly the
            // 500000 false easting.
            new Transformer(WGS84, utm).Transform(-3, 51, out x, out y);
            Assert.Equal(500000.0, x, 2);
            Assert.Equal(5649824.89, y, 2);
            new Transformer(utm, WGS84).Transform(x, y, out lon, out lat);
            Assert.Equal(-3, lon, 7);
            Assert.Equal(51, lat, 7);
        }

        [Fact]
        public void Wgs84ToBritishNationalGrid()
        {
            double x, y;
            new Transformer(WGS84, new Projection(CoordSystemEnum.OSGBNationalGrid)).Transform(-3, 51, out x, out y);
            Assert.Equal(329925.51, x, 2);
            // The northing is checked to one decimal place only.
            Assert.Equal(122766.04, y, 1);
        }

        [Fact]
        public void EsriPrjAndMapInfoCoordSysReadBack()
        {
            Projection utm = new Projection(30, true, DatumEnum.WGS84);
            string prj = AddIn.TempFile(".prj");
            utm.SaveProjectionToESRI(prj);
            Projection fromPrj = new Projection();
            fromPrj.CreateProjectionFromESRI(prj);

            string coordSys = utm.SaveProjectionToCoordSys();
            // Central meridian -3, scale 0.9996 and false easting 500000 are the UTM zone 30
            // parameters.
            Assert.Equal("Earth Projection 8, 104, \"m\", -3, 0, 0.9996, 500000, 0", coordSys);
            Projection fromCoordSys = new Projection();
            fromCoordSys.CreateProjectionFromCoordSys(coordSys);

            // Both reloaded projections must give the same northing as the directly built UTM
            // projection.
            foreach (Projection p in new[] { fromPrj, fromCoordSys })
            {
                double x, y;
                new Transformer(WGS84, p).Transform(-3, 51, out x, out y);
                Assert.Equal(5649824.89, y, 2);
            }
        }

        [Fact]
        public void UninitialisedProjectionIsRefused()
        {
            Assert.Throws<NotInitializedException>(() => new Transformer(WGS84, new Projection(CoordSystemEnum.NotDefined)));
            Assert.Throws<NotInitializedException>(() => new Projection().SaveProjectionToCoordSys());
        }

        [Fact]
        public void UtmNamesAndDatumList()
        {
            string[] names = OGRStringTables.FetchUTMNames();
            Assert.Equal(60, names.Length);
            // Zone n starts at (n - 1) * 6 - 180 degrees, so zone 31 at index 30 starts at 0E.
            Assert.Equal("UTM Zone 31,  Longitude 0E - 6E", names[30]);
            Assert.Equal("UTM Zone 1,  Longitude 180W - 174W", names[0]);
            // The datum list is indexed by the DatumEnum value.
            Assert.Equal("NAD83", OGRStringTables.UTMDatumList()[(int)DatumEnum.NAD83]);
        }
    }
}

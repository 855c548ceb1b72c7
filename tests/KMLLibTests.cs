/*
 * Tests KMLLib's exporters and KML importer on one scene, which WriteSample writes through
 * ExportInterface: a style with a hot spot, two pins, two lines and a polygon. The KML is written
 * under German number formatting and read back. The Google Maps and Virtual Earth pages are
 * checked for the script text their exporters emit. A hand-written KML checks that a style map
 * resolves to its normal style and that a network link pointing back to its own file does not make
 * loading hang.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using KMLLib;
using Xunit;

namespace Tests
{
    public class KMLLibTests
    {
        static KMLStyle MakeStyle(string name, Color line, Color fill)
        {
            KMLStyle style = new KMLStyle(name);
            style.Line.ColorLine = line;
            style.Line.Width = 3;
            style.Poly.ColorPoly = fill;
            style.Poly.Fill = true;
            return style;
        }

        /// <summary>
        /// KMLCoord takes longitude first, as the p2 asserts show. The four points close back on
        /// the first.
        /// </summary>
        static readonly KMLCoord[] Square = {
            new KMLCoord(-1.5, 52.25), new KMLCoord(-1.0, 52.25), new KMLCoord(-1.0, 52.75), new KMLCoord(-1.5, 52.25) };

        static void WriteSample(ExportInterface export, string file)
        {
            // Fill alpha 128 is an opacity of 128/255, about 0.502. The web page asserts therefore
            // match only its leading "0.5".
            KMLStyle red = MakeStyle("red", Color.FromArgb(255, 255, 0, 0), Color.FromArgb(128, 0, 0, 255));
            red.Icon.SetHotSpot(0.5, 0.25, HotSpotUnitsEnum.Fraction, HotSpotUnitsEnum.Fraction);
            export.AddStyle(red);
            export.CreateFile(file, false);
            // SetCamera takes latitude first, unlike KMLCoord.
            export.SetCamera(52.5, -1.25);
            export.WritePoint("p1", new KMLCoord(-1.25, 52.5), "Pin one", null, "first");
            export.WritePoint("p2", new KMLCoord(2.5, -3.75), "Pin two", null);
            export.WriteLine("l1", new[] { new KMLCoord(0, 0), new KMLCoord(1, 1) }, "Road", red);
            export.WritePolygon("g1", Square, "Field", red);
            // With a null style, the Google page writes undefined for the colour, width and
            // opacity.
            export.WriteLine("l2", new[] { new KMLCoord(2, 2), new KMLCoord(3, 3) }, "Track", null);
            export.CloseFile();
        }

        [Fact]
        public void KmlWrittenByTheExporterReadsBack()
        {
            string file = AddIn.TempFile(".kml");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma. The exact values read back below hold only if
            // the exporter writes numbers independently of the culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                WriteSample(new KMLExporter(), file);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            KMLImporter import = new KMLImporter();
            Assert.True(import.OpenFile(file));
            Assert.True(import.LoadData());
            Assert.Equal(52.5, import.CameraLatitude);
            Assert.Equal(-1.25, import.CameraLongitude);
            // Two pins, two lines and one polygon make five shapes.
            Assert.Equal(5, import.Shapes.Count);
            Assert.Equal(0.5, import.Style("red").Icon.HotSpot_X);

            KMLPoint pin = (KMLPoint)import.Shape("p2");
            Assert.Equal("Pin two", pin.Name);
            Assert.Equal(-3.75, pin.Coordinate.Latitude);
            Assert.Equal(2.5, pin.Coordinate.Longitude);

            KMLPolygon field = (KMLPolygon)import.Shape("g1");
            Assert.Equal("Field", field.Name);
            // The ring keeps its closing point, so it reads back with four points.
            Assert.Equal(4, field.OuterRing.Length);
            Assert.Equal(52.75, field.OuterRing[2].Latitude);
            Assert.Equal(Color.FromArgb(255, 255, 0, 0).ToArgb(), field.Style.Line.ColorLine.ToArgb());
            Assert.Equal(Color.FromArgb(128, 0, 0, 255).ToArgb(), field.Style.Poly.ColorPoly.ToArgb());
            Assert.Equal(2, ((KMLLine)import.Shape("l1")).Coordinates.Length);
        }

        [Fact]
        public void StyleMapIdResolvesToItsNormalStyle()
        {
            // a style map without an id is passed over; a network link back to the file is not read again
            string file = AddIn.TempFile(".kml");
            File.WriteAllText(file, "<kml xmlns=\"http://earth.google.com/kml/2.2\"><Document>" +
                "<Style id=\"blue\"><LineStyle><color>ffff0000</color></LineStyle></Style>" +
                "<StyleMap><Pair><key>normal</key><styleUrl>#blue</styleUrl></Pair></StyleMap>" +
                "<StyleMap id=\"map\"><Pair><key>normal</key><styleUrl>#blue</styleUrl></Pair></StyleMap>" +
                "<NetworkLink><Link><href>" + file + "</href></Link></NetworkLink>" +
                "</Document></kml>");
            KMLImporter import = new KMLImporter();
            import.OpenFile(file);
            // LoadData runs on a task, so a loop through the network link fails the test after 10
            // seconds instead of hanging it.
            Assert.True(Task.Run(() => import.LoadData()).Wait(10000));
            // KML colours are aabbggrr, so ffff0000 means alpha ff, blue ff, green 00 and red 00:
            // opaque blue.
            Assert.Equal(Color.Blue.ToArgb(), import.Style("map").Line.ColorLine.ToArgb());
        }

        [Fact]
        public void GoogleMapsPageHoldsTheShapesAndColours()
        {
            string file = AddIn.TempFile(".html");
            WriteSample(new GoogleMapExporter("KEY"), file);
            string page = File.ReadAllText(file);
            // addMarker receives the latitude, the longitude and p1's description.
            Assert.Contains("addMarker(52.5, -1.25, \"first\");", page);
            Assert.Contains("new GPolyline( [new GLatLng(0,0), new GLatLng(1,1) ], \"#FF0000\", 3, 1);", page);
            // After the closing vertex come the line colour, width 3, line opacity 1, then the
            // fill colour and fill opacity.
            Assert.Contains("new GLatLng(52.25,-1.5) ], \"#FF0000\", 3, 1, \"#0000FF\", 0.5", page);
            Assert.Contains("new GLatLng(3,3) ], undefined, undefined, undefined);", page);
        }

        [Fact]
        public void VirtualEarthPageHoldsTheShapesAndColours()
        {
            string file = AddIn.TempFile(".html");
            WriteSample(new VirtualEarthExporter(), file);
            string page = File.ReadAllText(file);
            // VELatLong takes latitude first, so p2 appears as -3.75,2.5.
            Assert.Contains("new VEShape(VEShapeType.Pushpin, new VELatLong(-3.75,2.5) );", page);
            Assert.Contains("new VEShape(VEShapeType.Polygon, [new VELatLong(52.25,-1.5), ", page);
            Assert.Contains("shape.SetFillColor(new VEColor(0,0,255,0.5", page);
            // Line alpha 255 becomes opacity 1.
            Assert.Contains("shape.SetLineColor(new VEColor(255,0,0,1) );", page);
        }
    }
}

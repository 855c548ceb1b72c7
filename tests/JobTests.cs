/*
 * Runs the add-in's commands end to end on MapPoint maps. Most tests import the bundled
 * sample.gml, export it, re-import the result into a fresh AddIn, and compare shapes and pushpins
 * as sorted, rounded "lat,lon" strings, so vertex order and the closing point don't matter. Other
 * tests check the web pages, the shapefile of pushpins with its notes, the Excel pushpin listing
 * taken from Console output, and the Boundary, Union, Intersect and Simplify commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Interop.MapPoint;
using PriroMex;
using Xunit;

namespace Tests
{
    public class JobTests
    {
        /// <summary>
        /// The tests rely on sample.gml sitting beside the test assembly. Judging by their asserts,
        /// it holds two shapes, one named Field, and pins at 50.75,-2.75 and 51.2,-2.2.
        /// </summary>
        static readonly string SampleGml = Path.Combine(Path.GetDirectoryName(typeof(JobTests).Assembly.Location), "sample.gml");

        // the distinct vertices of a shape, sorted, as "lat,lon" rounded to the given digits
        static string[] Corners(Shape shape, int digits = 1)
        {
            // Distinct drops the closing repeat of the first vertex. With one digit, a vertex at
            // 0.96,2.04 becomes "1,2".
            return ((object[])shape.Vertices).Cast<Location>()
                .Select(l => Math.Round(l.Latitude, digits) + "," + Math.Round(l.Longitude, digits))
                .Distinct().OrderBy(t => t).ToArray();
        }

        // the corners of each shape on the map, rounded to 1e-6
        static List<string[]> ShapesOf(Map map)
        {
            // Six digits let coordinates that went through a file format and back compare equal.
            return map.Shapes.Cast<Shape>().Select(s => Corners(s, 6)).ToList();
        }

        internal static List<string> PinsOf(Map map)
        {
            List<string> pins = new List<string>();
            // Pins from every data set are gathered and then sorted, so data set order doesn't
            // matter.
            foreach (DataSet ds in map.DataSets)
            {
                Recordset rs = ds.QueryAllRecords();
                for (rs.MoveFirst(); !rs.EOF; rs.MoveNext())
                    pins.Add(Math.Round(rs.Pushpin.Location.Latitude, 6) + "," + Math.Round(rs.Pushpin.Location.Longitude, 6));
            }
            pins.Sort();
            return pins;
        }

        static AddIn ImportSample()
        {
            AddIn addIn = new AddIn();
            addIn.Connect.ImportFile(SampleGml);
            return addIn;
        }

        [Theory]
        [InlineData((int)ExportType.GML, ".gml")]
        [InlineData((int)ExportType.KML, ".kml")]
        [InlineData((int)ExportType.SHP, ".shp")]
        [InlineData((int)ExportType.MIF, ".mif")]
        public void ImportedShapesExportAndReadBack(int exportType, string ext)
        {
            ExportType type = (ExportType)exportType;
            string file = AddIn.TempFile(ext);
            List<string[]> original;
            using (AddIn addIn = ImportSample())
            {
                original = ShapesOf(addIn.Map);
                Assert.Equal(2, original.Count);
                Assert.Equal(new[] { "50.75,-2.75", "51.2,-2.2" }, PinsOf(addIn.Map));
                foreach (Shape s in addIn.Map.Shapes)
                    addIn.Select(s);
                // With allShapes false only the selected shapes are exported, and no pushpins are
                // written. The defaults are closed shapes in geographic WGS84.
                addIn.Export(type, file, false, false);
                // A failed export shows a dialog with this title, which the harness records.
                Assert.DoesNotContain("PriroMex: Export Error", addIn.Dialogs);
            }
            if (type == ExportType.SHP)
            {
                Assert.True(File.Exists(Path.ChangeExtension(file, ".dbf")));
                Assert.True(File.Exists(Path.ChangeExtension(file, ".prj")));
            }
            if (type == ExportType.MIF)
                Assert.True(File.Exists(Path.ChangeExtension(file, ".mid")));

            // A new AddIn has a new map, so every shape on it comes from the re-import.
            using (AddIn addIn = new AddIn())
            {
                addIn.Connect.ImportFile(file);
                List<string[]> back = ShapesOf(addIn.Map);
                Assert.Equal(original.Count, back.Count);
                // The counts already match, so each original shape must appear once among those
                // read back.
                foreach (string[] shape in original)
                    Assert.Contains(back, b => b.SequenceEqual(shape));
            }
        }

        [Fact]
        public void ShapefileInUtmReadsBackThroughItsPrj()
        {
            string file = AddIn.TempFile(".shp");
            List<string[]> original;
            using (AddIn addIn = ImportSample())
            {
                original = ShapesOf(addIn.Map);
                foreach (Shape s in addIn.Map.Shapes)
                    addIn.Select(s);
                // Export sets only the coordinate system type, so the UTM zone, hemisphere and
                // datum must be set in PM beforehand.
                ShapeController.PM.UTMZone = 30;
                ShapeController.PM.UTMHemisphere = true;
                ShapeController.PM.UTMDatum = OGRWrapper.DatumEnum.WGS84;
                addIn.Export(ExportType.SHP, file, false, false, true, ParameterModel.CoordSysTypeEnum.UTM);
            }
            Assert.Contains("Transverse_Mercator", File.ReadAllText(Path.ChangeExtension(file, ".prj")));
            using (BinaryReader shp = new BinaryReader(File.OpenRead(file)))
            {
                // A shapefile header's bounding box starts at byte 36 as little-endian doubles,
                // which is how BinaryReader reads them, so this value is Xmin.
                shp.BaseStream.Seek(36, SeekOrigin.Begin);
                Assert.Equal(500000, shp.ReadDouble(), 3); // Xmin in metres: -3 degrees is the zone's central meridian
            }
            using (AddIn addIn = new AddIn())
            {
                // The corners match to six digits only if the import converts the metres back to
                // degrees through the .prj.
                addIn.Connect.ImportFile(file);
                List<string[]> back = ShapesOf(addIn.Map);
                foreach (string[] shape in original)
                    Assert.Contains(back, b => b.SequenceEqual(shape));
            }
        }

        [Theory]
        [InlineData((int)ExportType.VirtualEarth, "new VELatLong(50.5,-2.5), ", "shape.SetFillColor(new VEColor(0,255,0,")]
        [InlineData((int)ExportType.GoogleMaps, "new GLatLng(50.5,-2.5), ", "\"#00FF00\"")]
        public void WebPagesHoldTheSelectedShapes(int exportType, string vertex, string fill)
        {
            string file = AddIn.TempFile(".html");
            using (AddIn addIn = ImportSample())
            {
                // Only Field is selected, so only Field goes on the page.
                addIn.Select(addIn.MapShape("Field"));
                addIn.Export((ExportType)exportType, file, false, false);
            }
            string page = File.ReadAllText(file);
            Assert.Contains(vertex, page);
            Assert.Contains(fill, page);
        }

        [Fact]
        public void AllShapesExportWithPushpinsAndTheirNotes()
        {
            string file = AddIn.TempFile(".shp");
            using (AddIn addIn = ImportSample())
            {
                // a later pushpin with a longer note than the first one's
                addIn.Map.AddPushpin(addIn.Map.GetLocation(51, -2.5), "Mill").Note = "Grinds corn on Sundays";
                // This exports every shape, selected or not, and writes the pushpins to a second
                // shapefile with the _pushpin suffix.
                addIn.Export(ExportType.SHP, file, true, true);
            }
            using (AddIn addIn = new AddIn())
            {
                addIn.Connect.ImportFile(file);
                Assert.Equal(2, addIn.Map.Shapes.Count);
                addIn.Connect.ImportFile(file.Replace(".shp", "_pushpin.shp"));
                // Math.Round drops trailing zeros, so the Mill pin reads "51,-2.5".
                Assert.Equal(new[] { "50.75,-2.75", "51,-2.5", "51.2,-2.2" }, PinsOf(addIn.Map));
                List<string> notes = new List<string>();
                foreach (DataSet ds in addIn.Map.DataSets)
                {
                    Recordset rs = ds.QueryAllRecords();
                    for (rs.MoveFirst(); !rs.EOF; rs.MoveNext())
                        notes.Add(rs.Pushpin.Note);
                }
                Assert.Contains("NAME: Farm\r\nNOTE: Open daily", notes);
                // The Mill note is longer than Farm's "Open daily" yet comes back whole, so the
                // note column must fit the longest note, not the first one.
                Assert.Contains("NAME: Mill\r\nNOTE: Grinds corn on Sundays", notes);
            }
        }

        [Fact]
        public void ExcelListsThePinsOfADataLayerInsideEachShape()
        {
            StringWriter excel = new StringWriter();
            // The Excel output is checked through the Console text. The console is restored in
            // finally, so a failing export cannot leave it redirected.
            TextWriter console = Console.Out;
            using (AddIn addIn = new AddIn())
            {
                addIn.Select(addIn.AddShape("Zone", 50, 0, 52, 0, 52, 2, 50, 2));
                addIn.Select(addIn.AddShape("Empty", 10, 10, 11, 10, 11, 11));
                // Excel refuses this name as a sheet's: the shape is passed over, not the export
                addIn.Select(addIn.AddShape("A shape whose name is too long for a sheet", 20, 20, 21, 20, 21, 21));
                DataSet stores = addIn.Map.DataSets.Add("Stores", GeoDataMapType.geoDataMapTypeKML, GeoDataSetHowCreated.geoDataSetImported);
                // Inside, at 51,1, lies within Zone (50 to 52 by 0 to 2); Outside, at 53,1, lies
                // north of it.
                stores.AddPushpin(addIn.Map.GetLocation(51, 1), "Inside", new Field("Manager", "Ann"));
                stores.AddPushpin(addIn.Map.GetLocation(53, 1), "Outside", new Field("Manager", "Bob"));
                Console.SetOut(excel);
                try
                {
                    addIn.Export(ExportType.ExcelPushpin, "", false, false);
                }
                finally
                {
                    Console.SetOut(console);
                }
                Assert.Contains("PriroMex: Excel Pushpin Export", addIn.Dialogs);
            }
            string shown = excel.ToString();
            // Judging by these asserts, row 2 holds the first pin in Zone: the pin name in B, the
            // data set in E and the field value in H, with H1 as that field's header. A shape with
            // no pins still gets a sheet with its A1 header.
            Assert.Contains("Zone!B2 = Inside", shown);
            Assert.Contains("Zone!E2 = Stores", shown);
            Assert.Contains("Zone!H1 = Manager", shown);
            Assert.Contains("Zone!H2 = Ann", shown);
            Assert.DoesNotContain("Outside", shown);
            Assert.Contains("Empty!A1 = Shape", shown);
            Assert.DoesNotContain("#N/A", shown);
        }

        [Fact]
        public void BoundaryAroundFourPushpinsExtended()
        {
            using (AddIn addIn = new AddIn())
            {
                // The fifth pin lies inside the quadrilateral of the other four. The hull
                // therefore has four corners plus the closing repeat, which the asserts below
                // expect.
                double[][] pins = { new[] { 50.0, 0.0 }, new[] { 51.0, 0.1 }, new[] { 51.1, 1.0 }, new[] { 49.9, 0.9 }, new[] { 50.5, 0.5 } };
                foreach (double[] p in pins)
                    addIn.Map.AddPushpin(addIn.Map.GetLocation(p[0], p[1]), "Pin");
                ParameterModel pm = ShapeController.PM;
                pm.BoundarySource = BoundaryDlg.SOURCE_ALL;
                pm.BoundaryUseShapes = false;
                pm.BoundaryExtend = true;
                pm.BoundaryDistance = 1.0;
                // Boundary reads these PM settings and shows BoundaryDlg, whose OK the harness
                // clicks.
                addIn.Invoke("Boundary");

                Shape hull = (Shape)addIn.Map.Shapes.Cast<object>().Single();
                Assert.True(addIn.Selected.ContainsKey(hull.Name));
                Location[] v = ((object[])hull.Vertices).Cast<Location>().ToArray();
                Assert.Equal(5, v.Length);
                // each corner lies a mile or more out from the pushpins
                foreach (Location l in v)
                    foreach (double[] p in pins)
                        Assert.True(new MPCoord(l).Distance(new MPCoord(p[0], p[1])) >= 0.999);
                // The query counts the pins inside the hull, and all five must be found.
                Recordset rs = addIn.Map.DataSets.Cast<DataSet>().Single().QueryShape(hull);
                int inside = 0;
                for (rs.MoveFirst(); !rs.EOF; rs.MoveNext())
                    inside++;
                Assert.Equal(5, inside);
            }
        }

        static AddIn TwoSquares()
        {
            AddIn addIn = new AddIn();
            // Square A spans 0 to 2 on both axes and B spans 1 to 3, so they overlap in the square
            // from 1 to 2. Both stay selected.
            addIn.Select(addIn.AddShape("A", 0, 0, 2, 0, 2, 2, 0, 2));
            addIn.Select(addIn.AddShape("B", 1, 1, 3, 1, 3, 3, 1, 3));
            return addIn;
        }

        [Fact]
        public void UnionOfTwoOverlappingSquares()
        {
            using (AddIn addIn = TwoSquares())
            {
                addIn.Invoke("Union");
                Shape union = (Shape)addIn.Map.Shapes.Cast<object>().Single();
                Assert.Equal(new[] { union.Name }, addIn.Selected.Keys.Cast<string>());
                // The outline has eight corners, including the edge crossings at 1,2 and 2,1, and
                // the union is the only shape left on the map.
                Assert.Equal(new[] { "0,0", "0,2", "1,2", "1,3", "2,0", "2,1", "3,1", "3,3" }, Corners(union));
            }
        }

        [Fact]
        public void IntersectionOfTwoOverlappingSquares()
        {
            using (AddIn addIn = TwoSquares())
            {
                addIn.Invoke("Intersect");
                // Intersect keeps A and B and adds the overlap as a third shape, last in the
                // collection, with all three selected.
                Assert.Equal(3, addIn.Map.Shapes.Count);
                Shape piece = addIn.Map.Shapes.Cast<Shape>().Last();
                Assert.Equal(new[] { "1,1", "1,2", "2,1", "2,2" }, Corners(piece));
                Assert.Equal(3, addIn.Selected.Count);
                Assert.True(addIn.Selected.ContainsKey(piece.Name));
            }
        }

        [Fact]
        public void SimplifyDropsARedundantPoint()
        {
            using (AddIn addIn = new AddIn())
            {
                // The point 0,1 lies on the straight edge from 0,0 to 0,2, so a tolerance of 0.1
                // removes it and "0,1" drops out of the corners.
                Shape shape = addIn.AddShape("S", 0, 0, 0, 1, 0, 2, 2, 2, 2, 0);
                addIn.Select(shape);
                ShapeController.PM.SimplifyTolerance = 0.1;
                addIn.Invoke("Simplify");
                Assert.Equal(new[] { "0,0", "0,2", "2,0", "2,2" }, Corners(shape));
                Assert.Contains("PriroMex: Simplify", addIn.Dialogs);
            }
        }
    }
}

using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Interop.MapPoint;
using PriroMex;
using Xunit;

namespace Tests
{
    public class SlipTests
    {
        static Location[] Vertices(Shape shape)
        {
            // Vertices comes back as an object array that holds Location items.
            return ((object[])shape.Vertices).Cast<Location>().ToArray();
        }

        [Fact]
        public void MifPointsAndATriangleReadBack()
        {
            string selected = AddIn.TempFile(".mif"), all = AddIn.TempFile(".mif");
            using (AddIn addIn = new AddIn())
            {
                Shape triangle = addIn.AddShape("Tri", 50, 0, 51, 0, 51, 1);
                // The hidden line must survive the MIF round trip.
                triangle.Line.Visible = false;
                addIn.Select(triangle);
                for (int i = 0; i < 3; i++)
                    addIn.Map.AddPushpin(addIn.Map.GetLocation(52 + i, 2), "P" + i);
                addIn.Export(ExportType.MIF, selected, false, false);
                addIn.Export(ExportType.MIF, all, true, true);
            }
            using (AddIn addIn = new AddIn())
            {
                addIn.Connect.ImportFile(selected);
                Shape triangle = addIn.Map.Shapes.Cast<Shape>().Single();
                // Distinct positions are counted because a ring may repeat its first point at the
                // end.
                Assert.Equal(3, Vertices(triangle).Select(l => l.Latitude + "," + l.Longitude).Distinct().Count());
                Assert.False(triangle.Line.Visible);
            }
            using (AddIn addIn = new AddIn())
            {
                addIn.Connect.ImportFile(all);
                Assert.Equal(new[] { "52,2", "53,2", "54,2" }, JobTests.PinsOf(addIn.Map));
                Assert.Equal("Tri", addIn.Map.Shapes.Cast<Shape>().Single().Name);
            }
            string pline = AddIn.TempFile(".mif");
            // MIF writes x before y, so "0 50" is longitude 0, latitude 50. One part of three
            // points must come back as one three-vertex shape.
            File.WriteAllText(pline, "Version 300\nColumns 1\n  Name Char(20)\nData\nPLINE MULTIPLE 1\n3\n0 50\n1 50\n1 51\n");
            using (AddIn addIn = new AddIn())
            {
                addIn.Connect.ImportFile(pline);
                Assert.Equal(3, Vertices(addIn.Map.Shapes.Cast<Shape>().Single()).Length);
            }
        }

        [Fact]
        public void GmlKeepsASelectedShapesHiddenFillAndItsPoints()
        {
            string selected = AddIn.TempFile(".gml"), all = AddIn.TempFile(".gml");
            using (AddIn addIn = new AddIn())
            {
                Shape lake = addIn.AddShape("Lake", 50, 0, 51, 0, 51, 1, 50, 1);
                lake.Fill.Visible = false;
                lake.Line.ForeColor = 0xFF;
                addIn.Select(lake);
                addIn.Export(ExportType.GML, selected, false, false);
                // The export leaves the selected shape's own coordinate count at 4.
                Assert.Equal(4, ((MPShape)addIn.Selected["Lake"]).NumberOfCoords);
                // a saved type beyond the list falls back to its first entry, GML
                addIn.Export((ExportType)9, all, true, false);
            }
            using (AddIn addIn = new AddIn())
            {
                addIn.Connect.ImportFile(all);
                Shape lake = addIn.Map.Shapes.Cast<Shape>().Single();
                // The hidden fill and the line colour 0xFF must both survive GML.
                Assert.False(lake.Fill.Visible);
                Assert.Equal(0xFF, lake.Line.ForeColor);
            }
        }

        [Fact]
        public void ShpOpenLineKeepsItsOrder()
        {
            string file = AddIn.TempFile(".shp");
            using (AddIn addIn = new AddIn())
            {
                Map map = addIn.Map;
                // An open line. Longitudes 0, 1 and 2 must come back in that order, neither
                // reversed nor closed.
                Shape road = map.Shapes.AddPolyline(new[] { map.GetLocation(50, 0), map.GetLocation(51, 1), map.GetLocation(50, 2) });
                road.Name = "Road";
                addIn.Select(road);
                addIn.Export(ExportType.SHP, file, false, false, false);
            }
            using (AddIn addIn = new AddIn())
            {
                addIn.Connect.ImportFile(file);
                Location[] v = Vertices(addIn.Map.Shapes.Cast<Shape>().Single());
                Assert.Equal(new[] { 0.0, 1.0, 2.0 }, v.Select(l => l.Longitude));
            }
        }

        static void BigEndian(BinaryWriter w, int value)
        {
            // The shapefile file code, file length, record number and record length are
            // big-endian. BinaryWriter writes everything else little-endian, as the format
            // requires.
            w.Write(System.Net.IPAddress.HostToNetworkOrder(value));
        }

        [Fact]
        public void ShpMultipatchWithZAndNoMeasuresReadsEachRecord()
        {
            string file = AddIn.TempFile(".shp");
            // The .prj sidecar marks the coordinates as WGS84 degrees.
            File.WriteAllText(Path.ChangeExtension(file, ".prj"), "GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\"," +
                "SPHEROID[\"WGS_1984\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"Degree\",0.0174532925199433]]");
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                // two records of one ring of 4 points each, with the Z block and no M block
                BigEndian(w, 9994);
                for (int i = 0; i < 5; i++)
                    BigEndian(w, 0);
                // Lengths count 16-bit words. The 100-byte header is 50 words, and each record
                // adds a 4-word header and 82 words of content.
                BigEndian(w, 50 + 2 * (4 + 82));
                w.Write(1000);
                // Shape type 31 is MultiPatch. The eight zero doubles fill the box and the Z and M
                // ranges.
                w.Write(31);
                for (int i = 0; i < 8; i++)
                    w.Write(0.0);
                for (int r = 1; r <= 2; r++)
                {
                    BigEndian(w, r);
                    // Content is 4 type + 32 box + 4 parts + 4 points + 4 part start + 4 part type
                    // + 64 XY + 16 Z range + 32 Z = 164 bytes, or 82 words.
                    BigEndian(w, 82);
                    w.Write(31);
                    for (int i = 0; i < 4; i++)
                        w.Write(0.0);
                    w.Write(1);
                    w.Write(4);
                    w.Write(0);
                    // Part type 5 is a plain ring.
                    w.Write(5);
                    foreach (double[] xy in new[] { new[] { 0.0, 0 }, new[] { 1.0, 0 }, new[] { 1.0, 1 }, new[] { 0.0, 0 } })
                    {
                        // Adding the record number to x makes each record's first longitude 1.0 or
                        // 2.0, so the assertion shows that both records were read.
                        w.Write(xy[0] + r);
                        w.Write(xy[1] + 50);
                    }
                    // Z min, Z max and four Z values. No M block follows, so the reader must not
                    // expect measures.
                    for (int i = 0; i < 6; i++)
                        w.Write(10.0);
                }
            }
            using (AddIn addIn = new AddIn())
            {
                addIn.Connect.ImportFile(file);
                Assert.Equal(new[] { 1.0, 2.0 }, addIn.Map.Shapes.Cast<Shape>().Select(s => Vertices(s)[0].Longitude));
            }
        }

        [Fact]
        public void KmlStylesStayWithTheirShapesWhenOneIsGone()
        {
            string file = AddIn.TempFile(".kml");
            using (AddIn addIn = new AddIn())
            {
                for (int i = 0; i < 4; i++)
                {
                    Shape s = addIn.AddShape("K" + i, 50 + i, 0, 51 + i, 0, 51 + i, 1);
                    // The colours 0x10, 0x100, 0x1000 and 0x10000 are distinct. Latitude 50 + i
                    // lets the check recover i from the first vertex.
                    s.Line.ForeColor = 0x10 << (4 * i);
                    addIn.Select(s);
                }
                ((MPShape)addIn.Selected.Values.Cast<object>().First()).DeleteMapPointShape(addIn.Map);
                addIn.Export(ExportType.KML, file, false, false);
            }
            using (AddIn addIn = new AddIn())
            {
                addIn.Connect.ImportFile(file);
                Assert.Equal(3, addIn.Map.Shapes.Count);
                foreach (Shape s in addIn.Map.Shapes)
                    Assert.Equal(0x10 << (4 * (int)(Vertices(s)[0].Latitude - 50)), s.Line.ForeColor);
            }
        }

        [Theory]
        [InlineData((int)ExportType.KML, ".kml")]
        [InlineData((int)ExportType.MIF, ".mid")]
        public void AllShapesTakeAPushpinWithAnEmptyField(int exportType, string written)
        {
            // MIF writes attributes to a .mid file beside the .mif, so the pin name is looked for
            // there.
            string file = AddIn.TempFile(written == ".kml" ? ".kml" : ".mif");
            using (AddIn addIn = new AddIn())
            {
                addIn.AddShape("S", 50, 0, 51, 0, 51, 1);
                DataSet sites = addIn.Map.DataSets.Add("Sites", GeoDataMapType.geoDataMapTypePushpin, GeoDataSetHowCreated.geoDataSetImported);
                // A field with a null value must not raise the export error dialog.
                sites.AddPushpin(addIn.Map.GetLocation(50.5, 0.5), "Site", new Field("Phone", null));
                addIn.Export((ExportType)exportType, file, true, true);
                Assert.DoesNotContain("PriroMex: Export Error", addIn.Dialogs);
            }
            Assert.Contains("Site", File.ReadAllText(Path.ChangeExtension(file, written)));
        }

        [Fact]
        public void KmlWithoutShapesIsToldToTheUser()
        {
            string file = AddIn.TempFile(".kml");
            // A document with no shapes must be reported through a dialog.
            File.WriteAllText(file, "<kml xmlns=\"http://earth.google.com/kml/2.2\"><Document></Document></kml>");
            using (AddIn addIn = new AddIn())
            {
                addIn.Connect.ImportFile(file);
                Assert.Contains("PriroMex: Import", addIn.Dialogs);
            }
        }

        [Fact]
        public void BoundaryKeepsTheCornerDueNorthOfTheLastPoint()
        {
            using (AddIn addIn = new AddIn())
            {
                addIn.Select(addIn.AddShape("Meadow", 53.1, -1, 53.1, -0.9, 53, -0.9, 53, -1));
                addIn.Map.AddPushpin(addIn.Map.GetLocation(53.05, 0), "Pin");
                ShapeController.PM.BoundarySource = BoundaryDlg.SOURCE_ALL;
                ShapeController.PM.BoundaryUseShapes = true;
                ShapeController.PM.BoundaryExtend = false;
                addIn.Invoke("Boundary");

                Shape hull = addIn.Map.Shapes.Cast<Shape>().Single(s => s.Name != "Meadow");
                // 53.1,-1 lies due north of the shape's last vertex 53,-1. Distinct values are
                // sorted because the hull's start point and closing repeat are not fixed.
                Assert.Equal(new[] { "53,-0.9", "53,-1", "53.05,0", "53.1,-0.9", "53.1,-1" },
                    Vertices(hull).Select(l => l.Latitude + "," + l.Longitude).Distinct().OrderBy(c => c));
            }
        }

        static T Find<T>(Control form, string name) where T : Control
        {
            return (T)AddIn.All(form).Single(c => c.Name == name);
        }

        [Fact]
        public void BoundarySourceNoPushpinsNeedsShapes()
        {
            using (AddIn addIn = new AddIn())
            {
                addIn.Map.AddPushpin(addIn.Map.GetLocation(50, 0), "Pin");
                ParameterModel pm = ShapeController.PM;
                pm.BoundarySource = BoundaryDlg.SOURCE_NONE;
                pm.BoundaryUseShapes = true;
                // With no shapes selected, a source of none falls back to all pins.
                using (BoundaryDlg dlg = new BoundaryDlg(pm, addIn.Map, new Hashtable()))
                    Assert.True(Find<RadioButton>(dlg, "radioAllPins").Checked);

                addIn.Select(addIn.AddShape("S", 50, 0, 51, 0, 51, 1));
                using (BoundaryDlg dlg = new BoundaryDlg(pm, addIn.Map, addIn.Selected))
                {
                    CheckBox includeShapes = Find<CheckBox>(dlg, "checkIncludeShapes");
                    Assert.True(Find<RadioButton>(dlg, "radioNone").Checked);
                    // Unchecking shapes while the source is none moves the source back to all
                    // pins, and the box stays unchecked.
                    includeShapes.Checked = false;
                    Assert.True(Find<RadioButton>(dlg, "radioAllPins").Checked);
                    Assert.False(includeShapes.Checked);
                }
            }
        }
    }
}

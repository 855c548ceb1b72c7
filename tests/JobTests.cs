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
        static readonly string SampleGml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.gml");

        // the distinct vertices of each shape on the map, as "lat,lon" rounded to 1e-6
        static List<string[]> ShapesOf(Map map)
        {
            List<string[]> shapes = new List<string[]>();
            foreach (Shape s in map.Shapes)
                shapes.Add(((object[])s.Vertices).Cast<Location>()
                    .Select(l => Math.Round(l.Latitude, 6) + "," + Math.Round(l.Longitude, 6))
                    .Distinct().OrderBy(t => t).ToArray());
            return shapes;
        }

        static List<string> PinsOf(Map map)
        {
            List<string> pins = new List<string>();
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

        static void ExportAs(AddIn addIn, ExportType type, string file, bool allShapes, bool pushpins)
        {
            ParameterModel pm = ShapeController.PM;
            pm.ExportExtensionIndex = type;
            pm.DefaultExportFile = file;
            pm.ExportAllShapes = allShapes;
            pm.ExportPushpins = pushpins;
            pm.ExportCloseAllShapes = true;
            pm.CoordSystemTypeToUse = ParameterModel.CoordSysTypeEnum.GeographicWGS84;
            addIn.Invoke("Export");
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
                ExportAs(addIn, type, file, false, false);
                Assert.DoesNotContain("PriroMex: Export Error", addIn.Dialogs);
            }
            if (type == ExportType.SHP)
            {
                Assert.True(File.Exists(Path.ChangeExtension(file, ".dbf")));
                Assert.True(File.Exists(Path.ChangeExtension(file, ".prj")));
            }
            if (type == ExportType.MIF)
                Assert.True(File.Exists(Path.ChangeExtension(file, ".mid")));

            using (AddIn addIn = new AddIn())
            {
                addIn.Connect.ImportFile(file);
                List<string[]> back = ShapesOf(addIn.Map);
                Assert.Equal(original.Count, back.Count);
                foreach (string[] shape in original)
                    Assert.Contains(back, b => b.SequenceEqual(shape));
            }
        }
    }
}

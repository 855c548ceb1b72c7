// Example host: does MapPoint's part for the add-in and no more. It creates the stand-in
// application and its active map, connects the add-in, and shows a Tools menu of the commands the
// add-in added (invoked by method name on their target, as MapPoint does) and a list of the map's
// shapes and pushpins; choosing a shape makes it the map's selection. Its Data menu stands in for
// MapPoint's data import (a KML file's placemark points as a data layer) and for dragging a
// selected area on the map (the pixel rectangle around the chosen shape).
using System;
using System.IO;
using System.Windows.Forms;
using Interop.MapPoint;

namespace Host
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Interop.MapPoint.Application app = new Interop.MapPoint.Application();
            Map map = app.ActiveMap;
            PriroMex.Connect addIn = new PriroMex.Connect();
            Array custom = new object[0];
            addIn.OnConnection(app, 0, null, ref custom);

            Form window = new Form { Text = "Map (MapPoint stand-in)", Width = 600, Height = 400 };
            ListBox list = new ListBox { Dock = DockStyle.Fill, FormattingEnabled = true };
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem tools = new ToolStripMenuItem("Tools");
            ToolStripMenuItem data = new ToolStripMenuItem("Data");
            menu.Items.Add(tools);
            menu.Items.Add(data);
            window.Controls.Add(list);
            window.Controls.Add(menu);
            window.MainMenuStrip = menu;

            MethodInvoker refresh = delegate
            {
                list.Items.Clear();
                foreach (Shape shape in map.Shapes)
                    list.Items.Add(shape);
                foreach (DataSet ds in map.DataSets)
                {
                    Recordset rs = ds.QueryAllRecords();
                    for (rs.MoveFirst(); !rs.EOF; rs.MoveNext())
                        list.Items.Add(rs.Pushpin);
                }
            };
            list.Format += delegate(object sender, ListControlConvertEventArgs e)
            {
                Shape shape = e.ListItem as Shape;
                Pushpin pin = e.ListItem as Pushpin;
                if (shape != null)
                    e.Value = "Shape " + shape.Name + " (" + ((object[])shape.Vertices).Length + " vertices)";
                else
                    e.Value = "Pushpin " + pin.Name + " at " + pin.Location.Latitude + ", " + pin.Location.Longitude;
            };
            list.SelectedIndexChanged += delegate { map.Selection = list.SelectedItem as Shape; };

            foreach (Command cmd in app.Commands)
            {
                Command command = cmd;
                tools.DropDownItems.Add(command.DisplayName, null, delegate
                {
                    command.Target.GetType().GetMethod(command.MethodName).Invoke(command.Target, null);
                    refresh();
                });
            }

            data.DropDownItems.Add("Import KML Data Layer...", null, delegate
            {
                using (OpenFileDialog dlg = new OpenFileDialog { Filter = "KML files (*.kml)|*.kml" })
                {
                    KMLLib.KMLImporter kml = new KMLLib.KMLImporter();
                    if (dlg.ShowDialog(window) != DialogResult.OK || !kml.OpenFile(dlg.FileName) || !kml.LoadData())
                        return;
                    DataSet layer = map.DataSets.Add(Path.GetFileNameWithoutExtension(dlg.FileName),
                        GeoDataMapType.geoDataMapTypeKML, GeoDataSetHowCreated.geoDataSetImported);
                    foreach (object shp in kml.Shapes.Values)
                    {
                        KMLLib.KMLPoint pnt = shp as KMLLib.KMLPoint;
                        if (pnt != null)
                            layer.AddPushpin(map.GetLocation(pnt.Coordinate.Latitude, pnt.Coordinate.Longitude), pnt.Name,
                                new Field("Description", pnt.Description));
                    }
                }
                refresh();
            });
            data.DropDownItems.Add("Select Area of Chosen Shape", null, delegate
            {
                Shape shape = list.SelectedItem as Shape;
                if (shape == null)
                    return;
                int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
                foreach (Location loc in (object[])shape.Vertices)
                {
                    int x = map.LocationToX(loc), y = map.LocationToY(loc);
                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                }
                map.SelectedArea = new SelectedArea
                {
                    Location = map.XYToLocation((left + right) / 2, (top + bottom) / 2),
                    Width = right - left,
                    Height = bottom - top
                };
            });

            refresh();
            System.Windows.Forms.Application.Run(window);
            addIn.OnDisconnection(0, ref custom);
        }
    }
}

// Example host: does MapPoint's part for the add-in and no more. It creates the stand-in
// application and its active map, connects the add-in, and shows a Tools menu of the commands the
// add-in added (invoked by method name on their target, as MapPoint does) and a list of the map's
// shapes and pushpins; choosing a shape makes it the map's selection.
using System;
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
            menu.Items.Add(tools);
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

            refresh();
            System.Windows.Forms.Application.Run(window);
            addIn.OnDisconnection(0, ref custom);
        }
    }
}

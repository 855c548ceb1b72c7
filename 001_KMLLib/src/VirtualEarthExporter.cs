/*
 * Writes an HTML page, or a fragment for embedding, whose JavaScript draws points, polylines and
 * polygons with the Virtual Earth map control. CreateFile opens the file, writes the optional HTML
 * head, the control script, the map div, and script that creates and loads the map at once.
 * SetCamera and the Write methods then append top-level statements that build a VEShape, set its
 * title, description and style, and add it to the map. CloseFile ends the script and the optional
 * body, so calls must run CreateFile first and CloseFile last, since the other writers use
 * myWriter, which is null outside that span.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

using KMLLib;

namespace KMLLib
{
	/// <summary>
	/// Export to Microsoft Virtual Earth.
	/// </summary>
	public class VirtualEarthExporter : ExportInterface
	{
		/// <summary>
		/// Open output between CreateFile and CloseFile and null otherwise; CloseFile checks it so
		/// a second call does nothing.
		/// </summary>
		StreamWriter myWriter;
        int nShapeCounter;
        /// <summary>
        /// Styles keyed by KMLStyle.Name; a later style with the same name replaces the earlier
        /// one.
        /// </summary>
        System.Collections.Hashtable myStyles;
        /// <summary>
        /// When true, the doctype, html, head and body tags are left out so the output can be
        /// pasted into another page.
        /// </summary>
        bool bWriteFragment;

		public VirtualEarthExporter()
		{
			nShapeCounter  = 0;
            myStyles = new System.Collections.Hashtable();
			myWriter = null;
			bWriteFragment = false;
		}

		#region Writing Methods
		/// <summary>
		/// Create the file and HTML header, body, etc.
		/// </summary>
		/// <param name="fname">Name of file to create.</param>
		public void CreateFile(string fname, bool bFragment)
		{
			// Kept so CloseFile writes closing tags matching these opening ones.
			bWriteFragment = bFragment;
            // The false argument overwrites any existing file.
            myWriter = new StreamWriter(fname, false);
			
            if (! bWriteFragment)
            {
                myWriter.WriteLine("<!doctype html public \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
                myWriter.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"en\">");
                myWriter.WriteLine("<head>");
                myWriter.WriteLine("<meta http-equiv=\"content-type\" content=\"text/html; charset=utf-8\" />");
            }
            myWriter.WriteLine("<script type=\"text/javascript\" src=\"http://dev.virtualearth.net/mapcontrol/mapcontrol.ashx?v=6\">");
            myWriter.WriteLine("</script>");

			if (!bWriteFragment)
			{
                myWriter.WriteLine("</head>");
				myWriter.WriteLine("<body>");
			}

			myWriter.WriteLine("<!-- Virtual Earth Code created by PriroMex, http://www.priromex.example -->");
			// VEMap is given the id "myMap", so the two must match.
			myWriter.WriteLine("<div id=\"myMap\" style=\"position:absolute; width:800px; height:600px;\">");
			myWriter.WriteLine("</div>");
			
			myWriter.WriteLine("<script type=\"text/javascript\">");
			// The map is created and loaded as soon as this script runs, which is after the div
			// above it exists; later statements run at top level in the order written.
			myWriter.WriteLine("var map= new VEMap('myMap');");
			myWriter.WriteLine("map.LoadMap( );");			
			// Global reused for each shape the Write methods build.
			myWriter.WriteLine("var shape;");
        }

        /// <summary>
        /// Close the file with JS closing. 
        /// </summary>
        public void CloseFile()
		{
			if (myWriter != null)
			{
				// No function or CDATA block was opened, so only the script tag is closed.
				myWriter.WriteLine("</script>");

				if (!bWriteFragment)
				{
					myWriter.WriteLine("</body>");
					myWriter.WriteLine("</html>");
				}
				
                myWriter.Close();
				myWriter = null;
			}
			
		}

        /// <summary>
        /// Incremented before use: the first call returns "shape1".
        /// </summary>
        string CreateShapeId()
		{
			return "shape" + Convert.ToString( ++nShapeCounter );
		}

        string CreateColorString(System.Drawing.Color col)
        {
            // Alpha is scaled to 0..1 and formatted with ciFormat; R, G and B are written as plain
            // integers. Example: Color.FromArgb(128, 255, 0, 16) gives "new
            // VEColor(255,0,16,0.501960784313725) ".
            return "new VEColor(" + Convert.ToString(col.R) + "," + Convert.ToString(col.G) + "," + Convert.ToString(col.B) + "," + Convert.ToString(col.A / 255d, ciFormat) +") ";
        }

        static string EscapeJsString(string s)
        {
            if (s == null) return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c < 0x20 || c == '"' || c == '\'' || c == '\\' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:X4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public void AddStyle(KMLStyle style)
        {
            // Removed first because Hashtable.Add throws on a duplicate key.
            if (myStyles.ContainsKey(style.Name))
            {
                myStyles.Remove(style.Name);
            }
            myStyles.Add(style.Name, style);
        }

        public void SetCamera(double lat, double lng)
        {
            // Shorter overloads fill in an altitude of 1000 and zero heading, tilt and roll.
            SetCamera(lat, lng, 1000, 0, 0, 0);
        }
        public void SetCamera(double lat, double lng, double alt)
        {
            SetCamera(lat, lng, alt, 0, 0, 0);
        }
        public void SetCamera(double lat, double lng, double alt, double heading, double tilt, double roll)
        {
            // Sets the centre only; the zoom level is left as LoadMap set it.
            myWriter.WriteLine("map.SetCenter( new VELatLong({0},{1}) );", lat.ToString(ciFormat), lng.ToString(ciFormat));
        }

        public void WritePoint(string id, KMLCoord cd, string name, KMLStyle style, string desc, AltitudeModeEnum amode, bool extrude)
        {
            // Create new style if need be
            if ((style != null) && (!myStyles.ContainsKey(style.Name)))
                AddStyle(style);

            // A point becomes a pushpin shape whose title is always written, even when name is
            // empty.
            myWriter.WriteLine("shape = new VEShape(VEShapeType.Pushpin, new VELatLong({0},{1}) );", cd.Latitude.ToString(ciFormat), cd.Longitude.ToString(ciFormat));
            myWriter.WriteLine("shape.SetTitle(\"{0}\");", EscapeJsString(name));
            // desc must be non-null here; an empty string skips SetDescription.
            if (desc.Length > 0)
                myWriter.WriteLine("shape.SetDescription(\"{0}\");", EscapeJsString(desc));

            myWriter.WriteLine("map.AddShape(shape);");
        }

        public void WritePoint(string id, KMLCoord cd, string name, KMLStyle style)
        {
            WritePoint(id, cd, name, style, "", AltitudeModeEnum.ClampToGround, false);
        }
        public void WritePoint(string id, KMLCoord cd, string name, KMLStyle style, string desc)
        {
            WritePoint(id, cd, name, style, desc, AltitudeModeEnum.ClampToGround, false);
        }

        public void WriteLine(string id, KMLCoord[] cd, string name, KMLStyle style, string desc, AltitudeModeEnum amode, bool extrude, bool tessellate)
        {
            // Create new style if need be
            if ((style != null) && (!myStyles.ContainsKey(style.Name)))
                AddStyle(style);

            myWriter.Write("shape = new VEShape(VEShapeType.Polyline, [");
            // All points but the last get a trailing comma, with a line break after each third;
            // the last closes the array and the constructor. cd must hold at least one point.
            for (int ii = 0; ii < cd.Length - 1; ii++)
            {
                myWriter.Write("new VELatLong({0},{1}), ", cd[ii].Latitude.ToString(ciFormat), cd[ii].Longitude.ToString(ciFormat));
                if (ii % 3 == 2)
                    myWriter.WriteLine();
            }
            myWriter.WriteLine("new VELatLong({0},{1}) ]);", cd[cd.Length - 1].Latitude.ToString(ciFormat), cd[cd.Length - 1].Longitude.ToString(ciFormat));

            myWriter.WriteLine("shape.SetTitle(\"{0}\");", EscapeJsString(name));
            if (desc.Length > 0)
                myWriter.WriteLine("shape.SetDescription(\"{0}\");", EscapeJsString(desc));

            // Width and colour are set only when the style defines them; otherwise the control's
            // defaults apply.
            if (style != null)
            {
                if (style.Line.WidthSet)
                    myWriter.WriteLine("shape.SetLineWidth({0});", style.Line.Width);

                if (style.Line.ColorSet)
                    myWriter.WriteLine("shape.SetLineColor(" + CreateColorString(style.Line.ColorLine) + ");");
            }

            // Hides the pushpin icon on the line.
            myWriter.WriteLine("shape.HideIcon();");

            myWriter.WriteLine("map.AddShape(shape);");
        }

        public void WriteLine(string id, KMLCoord[] cd, string name, KMLStyle style)
        {
            WriteLine(id, cd, name, style, "", AltitudeModeEnum.ClampToGround, false, false);
        }
        public void WriteLine(string id, KMLCoord[] cd, string name, KMLStyle style, string desc)
        {
            WriteLine(id, cd, name, style, desc, AltitudeModeEnum.ClampToGround, false, false);
        }

        public void WritePolygon(string id, KMLCoord[] cd, string name, KMLStyle style, string desc, AltitudeModeEnum amode, bool extrude, bool tessellate)
        {
            // Create new style if need be
            if ((style != null) && (!myStyles.ContainsKey(style.Name)))
                AddStyle(style);

            // Start the ball rolling
            myWriter.Write("shape = new VEShape(VEShapeType.Polygon, [");
            
            // Iterate 
            for (int ii = 0; ii < cd.Length - 1; ii++)
            {
                myWriter.Write("new VELatLong({0},{1}), ", cd[ii].Latitude.ToString(ciFormat), cd[ii].Longitude.ToString(ciFormat));
                if (ii % 3 == 2)
                    myWriter.WriteLine();
            }
            
            // Finish it off
            myWriter.WriteLine("new VELatLong({0},{1}) ]);", cd[cd.Length-1].Latitude.ToString(ciFormat), cd[cd.Length - 1].Longitude.ToString(ciFormat));

            
            myWriter.WriteLine("shape.SetTitle(\"{0}\");", EscapeJsString(name));
            if (desc.Length > 0)
                myWriter.WriteLine("shape.SetDescription(\"{0}\");", EscapeJsString(desc));

            // Style stuff
            if (style != null)
            {
                if (style.Line.WidthSet)
                    myWriter.WriteLine("shape.SetLineWidth({0});", style.Line.Width);

                if (style.Line.ColorSet)
                    myWriter.WriteLine("shape.SetLineColor(" + CreateColorString(style.Line.ColorLine) + ");");

                // Fill is written only when Poly has a colour and Fill is true; setting ColorPoly
                // turns Fill on unless it was set explicitly, and otherwise the fill stays at the
                // control's default.
                if (style.Poly.ColorSet && style.Poly.FillSet && style.Poly.Fill)
                    myWriter.WriteLine("shape.SetFillColor(" + CreateColorString(style.Poly.ColorPoly) + ");");
            }

            // Lastly, add the shape to the map
            myWriter.WriteLine("shape.HideIcon();");
            myWriter.WriteLine("map.AddShape(shape);");
        }

        public void WritePolygon(string id, KMLCoord[] cd, string name, KMLStyle style)
        {
            WritePolygon(id, cd, name, style, "", AltitudeModeEnum.ClampToGround, false, false);
        }
        public void WritePolygon(string id, KMLCoord[] cd, string name, KMLStyle style, string desc)
        {
            WritePolygon(id, cd, name, style, desc, AltitudeModeEnum.ClampToGround, false, false);
        }
        #endregion

		/// <summary>
		/// Shared en-US culture so coordinates and alpha use a dot as decimal separator on any
		/// locale.
		/// </summary>
		static CultureInfo ciFormat = new CultureInfo("en-US");		
	}
}

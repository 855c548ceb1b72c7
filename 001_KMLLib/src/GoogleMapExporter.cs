/*
 * Writes an HTML page, or a fragment for embedding, whose JavaScript draws points, polylines and
 * polygons with the Google Maps v2 API. CreateFile opens the file and writes the optional HTML
 * head, the API script tag keyed with the ID given to the constructor, the map div, an addMarker
 * helper and the opening of a load() function. SetCamera and the Write methods then append
 * statements inside load(), and CloseFile closes load(), calls it and ends the script and optional
 * body. The order CreateFile, then SetCamera and Write calls, then CloseFile is required, because
 * those methods write through myWriter, which is null before CreateFile and after CloseFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

using KMLLib;

namespace KMLLib
{
	/// <summary>
	/// Export to Google Maps.
	/// </summary>
	public class GoogleMapExporter : ExportInterface
	{
		/// <summary>
		/// Open output between CreateFile and CloseFile and null otherwise; CloseFile uses the null
		/// check so a second call does nothing.
		/// </summary>
		StreamWriter myWriter;
        int nShapeCounter;
        /// <summary>
        /// Styles keyed by KMLStyle.Name; a later style with the same name replaces the earlier
        /// one.
        /// </summary>
        System.Collections.Hashtable myStyles;

        /// <summary>
        /// Key inserted into the API script URL in CreateFile.
        /// </summary>
        string sGoogleID;
        /// <summary>
        /// When true, the doctype, html, head and body tags are left out so the output can be
        /// pasted into an existing page.
        /// </summary>
        bool bWriteFragment;

		public GoogleMapExporter(string google_id)
		{
            sGoogleID = google_id;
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
			// Kept so that CloseFile writes closing tags matching the opening ones written here.
			bWriteFragment = bFragment;
            // The false argument overwrites any existing file rather than appending.
            myWriter = new StreamWriter(fname, false);
			
            if (! bWriteFragment)
            {
                myWriter.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\">");
                myWriter.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
                myWriter.WriteLine("<head>");
                myWriter.WriteLine("<meta http-equiv=\"content-type\" content=\"text/html; charset=utf-8\" />");
            }
            // Written in both modes; "&amp;" is the XHTML-escaped ampersand between URL
            // parameters.
            myWriter.WriteLine("<script src=\"http://maps.google.com/maps?file=api&amp;v=2&amp;key={0}\" type=\"text/javascript\"></script>", sGoogleID);

			if (!bWriteFragment)
			{
                myWriter.WriteLine("</head>");
				myWriter.WriteLine("<body>");
			}

			myWriter.WriteLine("<!-- Google Maps script written by PriroMex,  http://www.priromex.example -->");
			// load() looks this element up by the id "map", so the two must stay in step.
			myWriter.WriteLine("<div id=\"map\" style=\"width: 800px; height: 500px\"></div>");
			
			myWriter.WriteLine("<script type=\"text/javascript\">");
			// The CDATA section lets the script contain < and & under XHTML, and the leading //
			// hides the marker from JavaScript; CloseFile writes the matching end.
			myWriter.WriteLine("//<![CDATA[");
			
            // Globals shared by addMarker and every statement the Write methods emit; shape is
            // reused for each line or polygon.
            myWriter.WriteLine("var map, shape;");

            // Each WritePoint emits one call to this helper, which places a marker and opens desc
            // as HTML in an info window on click.
            myWriter.WriteLine("function addMarker(lat, lng, desc) {");
            myWriter.WriteLine("var marker = new GMarker( new GLatLng(lat,lng) );");
            myWriter.WriteLine("GEvent.addListener(marker, 'click', function() { marker.openInfoWindowHtml(desc); } );");
            myWriter.WriteLine("map.addOverlay(marker);\r\n}");

	        // Both load() and the compatibility check are left open, so everything written later
	        // runs only when GBrowserIsCompatible() is true; CloseFile supplies the two closing
	        // braces.
	        myWriter.WriteLine("function load() {");
            myWriter.WriteLine("if (GBrowserIsCompatible()) {");
        	myWriter.WriteLine("map = new GMap2(document.getElementById(\"map\"));");
			
            // Add default controls
            myWriter.WriteLine("map.addControl(new GSmallMapControl());");
            myWriter.WriteLine("map.addControl(new GMapTypeControl());");
        }

        /// <summary>
        /// Close the file with JS closing. 
        /// </summary>
        public void CloseFile()
		{
			if (myWriter != null)
			{
                // Closes the if block and load(), then calls load() at once; the map div has
                // already been written above the script, so getElementById finds it.
                myWriter.WriteLine("}\r\n}\r\nload();");
                // GUnload is run when the page is left.
                myWriter.WriteLine("window.onunload = GUnload;");

				myWriter.WriteLine("//]]>");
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
        /// The counter is incremented before use, so the first call returns "shape1" and the second
        /// "shape2".
        /// </summary>
        string CreateShapeId()
		{
			return "shape" + Convert.ToString( ++nShapeCounter );
		}

        string CreateColorString(System.Drawing.Color col)
        {
            // Produces "#RRGGBB" with its surrounding quotes so it can be written straight into
            // the call as a string literal; alpha is dropped here and written separately as
            // opacity. Example: Color.FromArgb(128, 255, 0, 16) gives "#FF0010".
            return String.Format("\"#{0:X2}{1:X2}{2:X2}\"", col.R, col.G, col.B);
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
            // The shorter overloads fill in an altitude of 1000 and zero heading, tilt and roll.
            SetCamera(lat, lng, 1000, 0, 0, 0);
        }
        public void SetCamera(double lat, double lng, double alt)
        {
            SetCamera(lat, lng, alt, 0, 0, 0);
        }
        public void SetCamera(double lat, double lng, double alt, double heading, double tilt, double roll)
        {
            // Emits setCenter with a fixed zoom level of 5, inside load(), after the map object
            // was created in CreateFile.
            myWriter.WriteLine("map.setCenter( new GLatLng({0},{1}), 5 );", lat.ToString(ciFormat), lng.ToString(ciFormat));
        }

        public void WritePoint(string id, KMLCoord cd, string name, KMLStyle style, string desc, AltitudeModeEnum amode, bool extrude)
        {
            // Create new style if need be
            if ((style != null) && (!myStyles.ContainsKey(style.Name)))
                AddStyle(style);

            // Coordinates are formatted with ciFormat so decimals use a dot; desc is escaped into
            // the double-quoted argument that addMarker shows as HTML.
            myWriter.WriteLine( "addMarker({0}, {1}, \"{2}\");", cd.Latitude.ToString(ciFormat), cd.Longitude.ToString(ciFormat), EscapeJsString(desc));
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

            myWriter.Write( "shape = new GPolyline( [");
            // Every point but the last is written with a trailing comma and a line break after
            // each third; the last point closes the array. With 4 points, indices 0 to 2 go here
            // (break after index 2) and index 3 follows. cd must hold at least one point.
            for (int ii = 0; ii < cd.Length - 1; ii++)
            {
                myWriter.Write("new GLatLng({0},{1}), ", cd[ii].Latitude.ToString(ciFormat), cd[ii].Longitude.ToString(ciFormat));
                if (ii % 3 == 2)
                    myWriter.WriteLine();
            }
            
            // Arguments to GPolyline are positional (points, colour, weight, opacity), so a
            // missing value is written as undefined, which keeps the map's default.
            myWriter.Write("new GLatLng({0},{1}) ], ", cd[cd.Length-1].Latitude.ToString(ciFormat), cd[cd.Length - 1].Longitude.ToString(ciFormat));

            // Add in style stuff directly here
            if (style != null && style.Line.ColorSet)
                myWriter.Write(CreateColorString(style.Line.ColorLine));
            else
                myWriter.Write("undefined");

            myWriter.Write(", ");

            // Width is an unsigned integer, so no culture formatting is needed.
            if (style != null && style.Line.WidthSet)
                myWriter.Write("{0}, ", style.Line.Width);
            else
                myWriter.Write("undefined, ");

            // Opacity is the line colour's alpha scaled to 0..1, written only when a colour is
            // set. Example: A = 128 gives 128 / 255 ≈ 0.502.
            if (style != null && style.Line.ColorSet)
            {
                double fAlpha = style.Line.ColorLine.A / 255d;
                myWriter.Write("{0}", fAlpha.ToString(ciFormat));
            }
            else
                myWriter.Write("undefined");

            myWriter.WriteLine(");");

            // The overlay is added before the next shape reassigns the global variable.
            myWriter.WriteLine("map.addOverlay(shape);");
        }

        public void WriteLine(string id, KMLCoord[] cd, string name, KMLStyle style)
        {
            WriteLine(id, cd, name, style, "", AltitudeModeEnum.ClampToGround, false, false);
        }
        public void WriteLine(string id, KMLCoord[] cd, string name, KMLStyle style, string desc)
        {
            WriteLine(id, cd, name, style, desc, AltitudeModeEnum.ClampToGround, false, false);
        }

        /// <summary>
        /// Writes the same points and stroke arguments as WriteLine, then two fill arguments: the
        /// polygon colour and its alpha as opacity only when Poly has a colour set and Fill is true
        /// (setting ColorPoly turns Fill on unless it was set explicitly); otherwise white at
        /// opacity 0.0, which leaves the interior transparent.
        /// </summary>
        public void WritePolygon(string id, KMLCoord[] cd, string name, KMLStyle style, string desc, AltitudeModeEnum amode, bool extrude, bool tessellate)
        {
            // Create new style if need be
            if ((style != null) && (!myStyles.ContainsKey(style.Name)))
                AddStyle(style);

            // Start the ball rolling
            myWriter.Write("shape = new GPolygon( [");
            
            // Iterate 
            for (int ii = 0; ii < cd.Length - 1; ii++)
            {
                myWriter.Write("new GLatLng({0},{1}), ", cd[ii].Latitude.ToString(ciFormat), cd[ii].Longitude.ToString(ciFormat));
                if (ii % 3 == 2)
                    myWriter.WriteLine();
            }
            
            // Finish it off
            myWriter.Write("new GLatLng({0},{1}) ], ", cd[cd.Length-1].Latitude.ToString(ciFormat), cd[cd.Length - 1].Longitude.ToString(ciFormat));

            // Add in style stuff directly here
            if (style != null && style.Line.ColorSet)
                myWriter.Write(CreateColorString(style.Line.ColorLine));
            else
                myWriter.Write("undefined");

            myWriter.Write(", ");

            if (style != null && style.Line.WidthSet)
                myWriter.Write("{0}, ", style.Line.Width);
            else
                myWriter.Write("undefined, ");

            // Stroke opacity, taken from the line colour's alpha as in WriteLine.
            if (style != null && style.Line.ColorSet)
                myWriter.Write("{0}", (style.Line.ColorLine.A / 255d).ToString(ciFormat));
            else
                myWriter.Write("undefined");

            // Now the real test
            if (style != null && style.Poly.ColorSet && style.Poly.FillSet && style.Poly.Fill)
                myWriter.WriteLine(", {0}, {1} );", CreateColorString(style.Poly.ColorPoly), (style.Poly.ColorPoly.A / 255d).ToString(ciFormat));
            else
                myWriter.WriteLine(", \"#FFFFFF\", 0.0); "); 


            // Lastly, add the shape to the map
            myWriter.WriteLine("map.addOverlay(shape);");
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
		/// One culture shared by all instances so numbers are written as 51.5, never 51,5, whatever
		/// the machine's locale.
		/// </summary>
		static CultureInfo ciFormat = new CultureInfo("en-US");		
	}
}

using System;
using System.Linq;
using System.Globalization;

namespace KMLLib {
    /// <summary>
    /// Immutable lng/lat/alt value; latitude is clamped to [-90, 90] and longitude to [-180, 180]
    /// by the numeric constructors only, so parsed text keeps whatever range it had.
    /// </summary>
    public class KMLCoord {
        private static char[] delimiters = { ',' }; // delimiter to use between the values of the coordinate
        /// <summary>
        /// Tolerance used by Equals on each axis; 0.00001 degrees is roughly a metre at the
        /// equator.
        /// </summary>
        private const double EPSILON = 0.00001;
        /// <summary>
        /// Fixed culture so ToString always writes '.' as the decimal separator, as KML requires,
        /// whatever the machine locale.
        /// </summary>
        private static CultureInfo ciFormat = new CultureInfo("en-US");
        private Double _lat;
        private Double _lng;
        private Double _alt;
        private bool _altSet;

        private KMLCoord() { } // no default constructor

        //---------------------------------------------------------------------
        /// <summary>
        /// Constructor that sets the value of this coordinate
        /// </summary>
        /// <param name="lng">Longitude, in degrees</param>
        /// <param name="lat">Latitude, in degrees</param>
        //---------------------------------------------------------------------
        public KMLCoord(double lng, double lat) {
            // Out-of-range values are clamped, not rejected: lat 95 becomes 90, lng -200 becomes
            // -180; there is no wrap-around.
            _lat = lat;
            if (_lat < -90.0)
                _lat = -90.0;
            if (_lat > 90.0)
                _lat = 90.0;
            _lng = lng;
            if (_lng < -180.0)
                _lng = -180.0;
            if (_lng > 180.0)
                _lng = 180.0;
            _alt = 0.0;
            // Two-argument form marks altitude as unset so ToString writes only "lng,lat".
            _altSet = false;
        }
        public KMLCoord(double lng, double lat, double alt) {
            _lat = lat;
            if (_lat < -90.0)
                _lat = -90.0;
            if (_lat > 90.0)
                _lat = 90.0;
            _lng = lng;
            if (_lng < -180.0)
                _lng = -180.0;
            if (_lng > 180.0)
                _lng = 180.0;
            _alt = alt;
            // Altitude is stored even when 0.0, and the flag makes ToString emit a third value.
            _altSet = true;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Constructor that sets the value of this coordinate from a string
        /// </summary>
        /// <param name="txt">Text of values</param>
        //---------------------------------------------------------------------
        public KMLCoord(string txt) {
            // Local format hides the static ciFormat; "." decimal and "," group separators keep
            // parsing independent of the current culture.
            NumberFormatInfo ciFormat = new NumberFormatInfo();
            ciFormat.NumberDecimalSeparator = ".";
            ciFormat.NumberGroupSeparator = ",";
            int[] num = { 3 };
            ciFormat.NumberGroupSizes = num;

            // Expects KML tuple order "lng,lat[,alt]"; e.g. "-122.08,37.42,10" gives lng -122.08,
            // lat 37.42, alt 10 with AltitudeSet true.
            string[] items = txt.Split(delimiters);
            _altSet = false;
            _alt = 0.0;
            _lat = 0.0;
            _lng = 0.0;
            // Split never returns an empty array, so this never triggers; an empty string reaches
            // the parse below and fails there.
            if (items.Length == 0)
                return;
            // Any parse failure stops early and leaves the remaining fields at 0 with altitude
            // unset, so bad text yields a partial coordinate rather than an exception.
            try {
                _lng = Convert.ToDouble(items[0], ciFormat);
            }
            catch { return; }
            if (items.Length == 1)
                return; // should have at least 2
            try {
                _lat = Convert.ToDouble(items[1], ciFormat);
            }
            catch { return; }
            // Values past the third are ignored.
            if (items.Length < 3)
                return;
            try {
                _alt = Convert.ToDouble(items[2], ciFormat);
                _altSet = true;
            }
            catch { return; }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Latitude of this coordinate
        /// </summary>
        //---------------------------------------------------------------------
        public double Latitude { get { return _lat; } }
        //---------------------------------------------------------------------
        /// <summary>
        /// Longitude of this coordinate
        /// </summary>
        //---------------------------------------------------------------------
        public double Longitude { get { return _lng; } }
        //---------------------------------------------------------------------
        /// <summary>
        /// Altitude of this coordinate
        /// </summary>
        //---------------------------------------------------------------------
        public double Altitude { get { return _alt; } }
        //---------------------------------------------------------------------
        /// <summary>
        /// True if the altitude has been set.
        /// </summary>
        //---------------------------------------------------------------------
        public bool AltitudeSet { get { return _altSet; } }
        //---------------------------------------------------------------------
        /// <summary>
        /// test the equality of this coordinate relative to the one passed in
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        //---------------------------------------------------------------------
        public override bool Equals(object obj) {
            // Also rejects null, since "is" is false for null.
            if (!(obj is KMLCoord))
                return false;
            KMLCoord cd = obj as KMLCoord;
            // A 2D and a 3D coordinate are never equal, even at altitude 0.
            if (cd.AltitudeSet != this.AltitudeSet)
                return false; // Altitude is not set for one but is set for the other.
            // Each axis must be within EPSILON; lat 10.000004 equals 10.0, lat 10.00002 does not.
            if (cd.Latitude < this.Latitude - EPSILON || cd.Latitude > this.Latitude + EPSILON)
                return false;
            if (cd.Longitude < this.Longitude - EPSILON || cd.Longitude > this.Longitude + EPSILON)
                return false;
            if (cd.Altitude < this.Altitude - EPSILON || cd.Altitude > this.Altitude + EPSILON)
                return false;
            return true;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Gets a hash code for this coordinate
        /// </summary>
        /// <returns></returns>
        //---------------------------------------------------------------------
        public override int GetHashCode() {
            // Equals allows EPSILON on each axis, so only AltitudeSet, which it compares exactly,
            // can go into the hash: coordinates that are Equal then share a hash.
            return _altSet.GetHashCode();
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Convert this coordinate to a string
        /// </summary>
        /// <returns>string representation of this coordinate</returns>
        //---------------------------------------------------------------------
        public override string ToString() {
            // Output order is lng,lat[,alt], the KML tuple order, matching what the string
            // constructor parses.
            string s = Convert.ToString(_lng, ciFormat) + "," + Convert.ToString(_lat, ciFormat);
            if (_altSet)
                return s + "," + Convert.ToString(_alt, ciFormat);
            return s;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Converts an array of coordinates to a string.
        /// </summary>
        /// <param name="cds">array of coordinates</param>
        /// <returns>string representation of the array</returns>
        //---------------------------------------------------------------------
        public static string ArrayToString(KMLCoord[] cds) {
            // Tuples are joined by single spaces, the separator KML uses inside a coordinates
            // element.
            if (cds.Length == 0)
                return ""; // nothing to do...
            string s = cds[0].ToString(); // get the first
            for (int i = 1; i < cds.Length; i++) {
                s = s + " " + cds[i].ToString();
            }
            return s;
        }
        /// <summary>
        /// Same as ArrayToString but closes the ring: if the last point does not equal the first,
        /// the first is appended again, as a KML LinearRing requires.
        /// </summary>
        public static string ArrayToRingString(KMLCoord[] cds) {
            if (cds.Length == 0)
                return ""; // nothing to do...
            string s = cds[0].ToString(); // get the first
            for (int i = 1; i < cds.Length; i++) {
                s = s + " " + cds[i].ToString();
            }
            // Uses the tolerant Equals, so a last point within EPSILON of the first counts as
            // already closed.
            if (!cds[0].Equals(cds[cds.Length-1]))
            s = s + " " + cds[0].ToString();
            return s;
        }
    }
}

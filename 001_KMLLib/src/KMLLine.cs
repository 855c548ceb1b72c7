using System;
using System.Collections; // for hashtable

namespace KMLLib {
    //---------------------------------------------------------------------
    /// <summary>
    /// Specialized object used to store a only a shape ... 
    /// </summary>
    //---------------------------------------------------------------------
    public class KMLLine : KMLShape {
        /// <summary>
        /// Null until coordinates are set; Valid treats null as invalid.
        /// </summary>
        private KMLCoord[] _coords;
        private bool _tessellate;
        //---------------------------------------------------------------------
        /// <summary>
        /// Creates a line with the specified name and no coordinates (not valid at this point).
        /// </summary>
        /// <param name="name">Name of the line</param>
        //---------------------------------------------------------------------
        public KMLLine(string id, string name) : base (id, name) {
            _coords = null;
            _tessellate = false;
        }
        //---------------------------------------------------------------------
        ///<summary>
        /// Set up a line with the given coordinate
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="cd"></param>
        //---------------------------------------------------------------------
        public KMLLine(string id, string name, KMLCoord[] cd) : base(id, name) {
            // Copies the array but not the coordinates in it; a null cd throws.
            _tessellate = false;
            int n = cd.Length;
            _coords = new KMLCoord[n];
            for (int i = 0; i < n; i++)
                _coords[i] = cd[i];
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Copy constructor - shaoow copy of the data...
        /// </summary>
        /// <param name="p"></param>
        //---------------------------------------------------------------------
        public KMLLine(KMLLine p, string name) : base(p.ID, name) {
            this.Description = p.Description;
            this.Extrude = p.Extrude;
            this.AltitudeMode = p.AltitudeMode;
            this.Tessellate = p.Tessellate;
            if (p.Coordinates != null) {
                int n = p.Coordinates.Length;
                _coords = new KMLCoord[n];
                for (int i = 0; i < n; i++) {
                    _coords[i] = p.Coordinates[i];
                }
            }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Coordinate arrays of the points along this line
        /// </summary>
        //---------------------------------------------------------------------
        public KMLCoord[] Coordinates { 
            // Getter and setter expose the array itself, with no copy.
            get { return _coords; }
            set { _coords = value; }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Is line segment to be tessellated. Normally only able to extrude
        /// segment where the first and last points have the same altitude.
        /// Using tesselate allows the extrusion to follow the terrain of the planet
        /// </summary>
        //---------------------------------------------------------------------
        public bool Tessellate {
            get { return _tessellate; }
            set { _tessellate = value; }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// A line is valid so long as it has at least two points.
        /// </summary>
        //---------------------------------------------------------------------
        public override bool Valid {
            get { 
                if (_coords == null)
                    return false;
                // Two points are the minimum for a drawable line segment.
                return _coords.Length >= 2;
            }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// new list of co-ordinates for this LineString.
        /// </summary>
        /// <param name="cd"></param>
        //---------------------------------------------------------------------
        public override void AddCoordinates(string cd) {
            // Replaces, not appends; whitespace-only text gives an empty array, which Valid
            // reports as invalid.
            string[] items = cd.Trim().Split(sp_delimiters, StringSplitOptions.RemoveEmptyEntries);
            _coords = new KMLCoord[items.Length];
            for (int i = 0; i < items.Length; i++) {
                _coords[i] = new KMLCoord(items[i]);
            }
        }
    }
}

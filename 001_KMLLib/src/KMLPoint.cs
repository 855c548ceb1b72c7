using System.Collections; // for hashtable

namespace KMLLib {
    /// <summary>
    /// Shape holding a single coordinate.
    /// </summary>
    public class KMLPoint : KMLShape {
        private KMLCoord _coord;
        //---------------------------------------------------------------------
        /// <summary>
        /// Set up a point with the given name at 0,0
        /// </summary>
        /// <param name="name">ID name</param>
        //---------------------------------------------------------------------
        public KMLPoint(string id, string name) : base(id, name) {
            _coord = new KMLCoord(0.0, 0.0);
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Set up a point at the specified coordinates with the given name
        /// </summary>
        /// <param name="name">Name of the point</param>
        /// <param name="cd">Coordinates to set as this point's position</param>
        //---------------------------------------------------------------------
        public KMLPoint(string id, string name, KMLCoord cd) : base(id, name) {
            // Stores the caller's coordinate reference; KMLCoord has no setters so sharing it is
            // harmless.
            _coord = cd;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Copy constructor - shaoow copy of the data...
        /// </summary>
        /// <param name="p"></param>
        //---------------------------------------------------------------------
        public KMLPoint(KMLPoint p, string name) : base (p.ID, name) {
            _coord = p.Coordinate;
            this.Description = p.Description;
            this.Extrude = p.Extrude;
            this.AltitudeMode = p.AltitudeMode;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Coordinate of the point
        /// </summary>
        //---------------------------------------------------------------------
        public KMLCoord Coordinate { 
            get { return _coord; }
            set { _coord = value; }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// A shape is valid only if it has a valid coordinate.
        /// </summary>
        //---------------------------------------------------------------------
        public override bool Valid { get { return !(_coord == null); } }
        //---------------------------------------------------------------------
        /// <summary>
        /// Allow this shape to record the string version of the coordinates.
        /// </summary>
        /// <param name="cd"></param>
        //---------------------------------------------------------------------
        public override void AddCoordinates(string cd) {
            // Replaces the position from "lng,lat[,alt]" text; malformed text yields a partial
            // coordinate, never null.
            _coord = new KMLCoord(cd);
        }
    }
}

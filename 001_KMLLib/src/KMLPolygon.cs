using System;
using System.Linq;
using System.Collections; // for hashtable

namespace KMLLib {
    //---------------------------------------------------------------------
    /// <summary>
    /// Specialized object used to store a only a shape ... 
    /// </summary>
    //---------------------------------------------------------------------
    public class KMLPolygon : KMLShape {
        /// <summary>
        /// Outer ring; may be open, since ArrayToRingString closes it on output.
        /// </summary>
        private KMLCoord[] _coords;
        /// <summary>
        /// Inner rings, each stored as a KMLCoord[].
        /// </summary>
        private System.Collections.ArrayList _icoords;
        private bool _tessellate;
        //---------------------------------------------------------------------
        /// <summary>
        /// Creates a polygon with the specified name and no coordinates (not valid at this point).
        /// </summary>
        /// <param name="name">Name of the polygon</param>
        //---------------------------------------------------------------------
        public KMLPolygon(string id, string name) : base(id, name) {
            _coords = null;
            _icoords = new ArrayList();
            _tessellate = false;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Set up a polygon with the given outer ring coordinates
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="cd"></param>
        //---------------------------------------------------------------------
        public KMLPolygon(string id, string name, KMLCoord[] cd) : base(id, name) {
            _tessellate = false;
            _icoords = new ArrayList();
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
        public KMLPolygon(KMLPolygon p, string name) : base(p.ID, name) {
            this.Description = p.Description;
            this.Extrude = p.Extrude;
            this.AltitudeMode = p.AltitudeMode;
            this.Tessellate = p.Tessellate;
            if (p.OuterRing != null) {
                int n = p.OuterRing.Length;
                _coords = new KMLCoord[n];
                for (int i = 0; i < n; i++) {
                    _coords[i] = p.OuterRing[i];
                }
            }
            _icoords = new ArrayList();
            if (p.NumInnerRings > 0) {
                for (int i = 0; i < p.NumInnerRings; i++) {
                    KMLCoord[] cds = p.InnerRing(i);
                    int nn = cds.Length;
                    KMLCoord[] cds2 = new KMLCoord[nn];
                    for (int ii = 0; ii < nn; ii++)
                        cds2[ii] = cds[ii];
                    _icoords.Add(cds2);
                }
            }      
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Coordinate arrays of the points along the outer ring
        /// </summary>
        //---------------------------------------------------------------------
        public KMLCoord[] OuterRing {
            get { return _coords; }
            set { _coords = value; }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Number of inner rings this object supports
        /// </summary>
        //---------------------------------------------------------------------
        public int NumInnerRings { get { return _icoords.Count; } }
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
        /// A polygon is valid so long as its outer ring has at least two points.
        /// </summary>
        //---------------------------------------------------------------------
        public override bool Valid {
            get { 
                if (_coords == null)
                    return false;
                // Only the outer ring is checked; a closed KML ring needs at least four positions,
                // so this is a looser test.
                return _coords.Length >= 2;
            }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// new list of co-ordinates for the outer ring of this polygon.
        /// </summary>
        /// <param name="cd"></param>
        //---------------------------------------------------------------------
        public override void AddCoordinates(string cd) {
            // Replaces the outer ring; inner rings are kept.
            string[] items = cd.Trim().Split(sp_delimiters, StringSplitOptions.RemoveEmptyEntries);
            _coords = new KMLCoord[items.Length];
            for (int i = 0; i < items.Length; i++) {
                _coords[i] = new KMLCoord(items[i]);
            }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Add another interior ring to this polygon
        /// </summary>
        /// <param name="cd">String of coordinates separated by delimiters</param>
        //---------------------------------------------------------------------
        public void AddInnerCoordinates(string cd) {
            // Appends an inner ring; whitespace-only text is skipped so no empty ring is added.
            string[] items = cd.Trim().Split(sp_delimiters, StringSplitOptions.RemoveEmptyEntries);
            if (items.Length == 0)
                return;
            KMLCoord[] crds = new KMLCoord[items.Length];
            for (int i = 0; i < items.Length; i++) {
                crds[i] = new KMLCoord(items[i]);
            }
            _icoords.Add(crds);
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Retrieve the inner ring at the specified index
        /// </summary>
        /// <param name="i">Index of the inner ring to return</param>
        /// <returns></returns>
        //---------------------------------------------------------------------
        public KMLCoord[] InnerRing(int i) {
            // Out-of-range index returns null rather than throwing; callers must check.
            if (i < 0)
                return null;
            if (i >= _icoords.Count)
                return null;
            return _icoords[i] as KMLCoord[];
        }
    }
}

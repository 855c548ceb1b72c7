using System.Collections.Generic;

namespace KMLLib {
    /// <summary>
    /// Container of other shapes, which may include nested multi-geometries.
    /// </summary>
    public class KMLMultiGeometry : KMLShape {
        private List<KMLShape> _shapes;
        //---------------------------------------------------------------------
        /// <summary>
        /// Creates a multi-geometry with the specified name and no shapes.
        /// </summary>
        /// <param name="name">Name of the multi-geometry</param>
        //---------------------------------------------------------------------
        public KMLMultiGeometry(string id, string name) : base(id, name) {
            _shapes = new List<KMLShape>();
        }
        public List<KMLShape> Shapes { get { return _shapes; } }
        /// <summary>
        /// Always true, since the list is created in the constructor and never replaced; an empty
        /// group counts as valid.
        /// </summary>
        public override bool Valid { get { return !(_shapes == null); } }
    }
}

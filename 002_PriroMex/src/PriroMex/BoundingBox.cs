/*
 * Keeps the smallest axis-aligned rectangle that holds a set of points, with X taken from
 * longitude and Y from latitude. Each constructor starts the box as a single point or as a copy of
 * another box. The Add overloads then widen it by single points, lists of points or other boxes,
 * so it grows and never shrinks.
 */
using System.Collections;

namespace PriroMex
{
	class BoundingBox
	{
	    private double  _lfMinX;
        private double  _lfMaxX;
        private double  _lfMinY;
        private double  _lfMaxY;

        internal BoundingBox(MPCoord cd)
        {
            _lfMinX = _lfMaxX = cd.Longitude;
            _lfMinY = _lfMaxY = cd.Latitude;
        }

        internal BoundingBox(double x, double y)
        {
            _lfMinX = _lfMaxX = x;
            _lfMinY = _lfMaxY = y;
        }

        internal BoundingBox(BoundingBox cd)
        {
            _lfMinX = cd.MinX;
            _lfMaxX = cd.MaxX;
            _lfMinY = cd.MinY;
            _lfMaxY = cd.MaxY;
        }

        /// <summary>
        /// The first element seeds the box, so the list must not be empty and that element must be
        /// an MPCoord. Add then visits it again, which changes nothing.
        /// </summary>
        internal BoundingBox(ArrayList coords)
        {
            MPCoord cd = coords[0] as MPCoord;
            _lfMinX = _lfMaxX = cd.Longitude;
            _lfMinY = _lfMaxY = cd.Latitude;
            Add(coords);
        }

        /// <summary>
        /// Coordinate 0 seeds the box, so the loop starts at index 1.
        /// </summary>
        internal BoundingBox(MPShape shp)
        {
            MPCoord cd = shp.GetCoord(0);
            _lfMinX = _lfMaxX = cd.Longitude;
            _lfMinY = _lfMaxY = cd.Latitude;
            for (int i = 1; i < shp.NumberOfCoords; i++) {
                Add(shp.GetCoord(i));
            }
        }

        internal double MinX
        {
            get
            {
                return _lfMinX;
            }
        }

        internal double MaxX
        {
            get
            {
                return _lfMaxX;
            }
        }

        internal double MinY
        {
            get
            {
                return _lfMinY;
            }
        }

        internal double MaxY
        {
            get
            {
                return _lfMaxY;
            }
        }

        /// <summary>
        /// An else-if is enough because the minimum never exceeds the maximum, so a value below the
        /// minimum cannot also lie above the maximum. For example, on a box with X from 0 to 0,
        /// adding longitude 2 sets MaxX to 2, and then adding -1 sets MinX to -1.
        /// </summary>
        internal void Add(MPCoord cd)
        {
            if (cd.Longitude < _lfMinX) {
                _lfMinX = cd.Longitude;
            } else if (cd.Longitude > _lfMaxX) {
                _lfMaxX = cd.Longitude;
            }
            if (cd.Latitude < _lfMinY) {
                _lfMinY = cd.Latitude;
            } else if (cd.Latitude > _lfMaxY) {
                _lfMaxY = cd.Latitude;
            }
        }

        internal void Add(double x, double y)
        {
            if (x < _lfMinX) {
                _lfMinX = x;
            } else if (x > _lfMaxX) {
                _lfMaxX = x;
            }
            if (y < _lfMinY) {
                _lfMinY = y;
            } else if (y > _lfMaxY) {
                _lfMaxY = y;
            }
        }

        /// <summary>
        /// Every element must be an MPCoord, because the foreach cast throws on any other type.
        /// </summary>
        internal void Add(ArrayList coords)
        {
            foreach (MPCoord cd in coords) {
                Add(cd);
            }
        }

        /// <summary>
        /// Forms the union of the two boxes. Each side is tested on its own because the other box
        /// can reach past both ends, so X from 0 to 2 joined with -1 to 5 gives -1 to 5.
        /// </summary>
        internal void Add(BoundingBox bbox)
        {            
            if (bbox.MinX < _lfMinX) {
                _lfMinX = bbox.MinX;
            }
            if (bbox.MaxX > _lfMaxX) {
                _lfMaxX = bbox.MaxX;
            }
            if (bbox.MinY < _lfMinY) {
                _lfMinY = bbox.MinY;
            }
            if (bbox.MaxY > _lfMaxY) {
                _lfMaxY = bbox.MaxY;
            }
        }
	}
}

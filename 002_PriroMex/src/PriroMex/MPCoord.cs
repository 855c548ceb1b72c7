using System;
using System.Globalization;

namespace PriroMex
{
    /// <summary>
    /// A point on the sphere: latitude and longitude in degrees, east positive. Ordered by
    /// longitude, then latitude, so that MPCoordSet can search it.
    /// </summary>
    internal class MPCoord : IComparable
    {
        private double _lat;

        private double _lon;

        internal MPCoord()
        {
        }

        internal MPCoord(MPCoord cd)
        {
            Copy(cd);
        }

        internal MPCoord(Interop.MapPoint.Location loc)
            : this(loc.Latitude, loc.Longitude)
        {
        }

        // latitude first, in degrees; the longitude is brought into (-180, 180]
        internal MPCoord(double latitude, double longitude)
        {
            _lat = latitude;
            _lon = Math.IEEERemainder(longitude, 360.0);
            if (_lon <= -180.0)
            {
                _lon += 360.0;
            }
        }

        // from a 3-D vector of any length, in MPLineSeg's convention (y points west)
        internal MPCoord(double x, double y, double z)
            : this(MPUtility.RAD2DEG * Math.Atan2(z, Math.Sqrt((x * x) + (y * y))), MPUtility.RAD2DEG * Math.Atan2(-y, x))
        {
        }

        internal double Latitude
        {
            get
            {
                return _lat;
            }
        }

        internal double Longitude
        {
            get
            {
                return _lon;
            }
        }

        internal double LatitudeRadians
        {
            get
            {
                return _lat * MPUtility.DEG2RAD;
            }
        }

        internal double LongitudeRadians
        {
            get
            {
                return _lon * MPUtility.DEG2RAD;
            }
        }

        // great circle distance in statute miles
        internal double Distance(MPCoord cd)
        {
            return DistanceRadians(cd) * MPUtility.RAD2MILES;
        }

        // central angle by the haversine formula
        internal double DistanceRadians(MPCoord cd)
        {
            double sinLat = Math.Sin(0.5 * (cd.LatitudeRadians - LatitudeRadians));
            double sinLon = Math.Sin(0.5 * (cd.LongitudeRadians - LongitudeRadians));
            double h = (sinLat * sinLat) + (Math.Cos(LatitudeRadians) * Math.Cos(cd.LatitudeRadians) * sinLon * sinLon);
            return 2.0 * Math.Asin(Math.Sqrt(Math.Min(1.0, h)));
        }

        // initial bearing towards cd, radians clockwise from north, in [0, 2pi)
        internal double Bearing(MPCoord cd)
        {
            double dLon = cd.LongitudeRadians - LongitudeRadians;
            double brg = Math.Atan2(Math.Sin(dLon) * Math.Cos(cd.LatitudeRadians),
                (Math.Cos(LatitudeRadians) * Math.Sin(cd.LatitudeRadians)) - (Math.Sin(LatitudeRadians) * Math.Cos(cd.LatitudeRadians) * Math.Cos(dLon)));
            if (brg < 0.0)
            {
                brg += MPUtility.TWOPI;
            }
            return (brg >= MPUtility.TWOPI) ? 0.0 : brg;
        }

        // the point reached going the angular distance along the bearing (0 = north, pi/2 = east)
        internal MPCoord NavigateBearingDistance(double bearing, double distanceRadians)
        {
            double lat = Math.Asin((Math.Sin(LatitudeRadians) * Math.Cos(distanceRadians)) +
                (Math.Cos(LatitudeRadians) * Math.Sin(distanceRadians) * Math.Cos(bearing)));
            double lon = LongitudeRadians + Math.Atan2(Math.Sin(bearing) * Math.Sin(distanceRadians) * Math.Cos(LatitudeRadians),
                Math.Cos(distanceRadians) - (Math.Sin(LatitudeRadians) * Math.Sin(lat)));
            return new MPCoord(lat * MPUtility.RAD2DEG, lon * MPUtility.RAD2DEG);
        }

        // the same point within 1e-5 degrees
        internal bool EquivalentTo(MPCoord cd)
        {
            return (Math.Abs(_lat - cd._lat) <= MPUtility.EPSILON) && (Math.Abs(_lon - cd._lon) <= MPUtility.EPSILON);
        }

        internal bool FastEquivalentTo(MPCoord cd)
        {
            return ((_lat == cd._lat) && (_lon == cd._lon)) || EquivalentTo(cd);
        }

        // on the same meridian within 1e-5 degrees
        internal bool OnMeridian(MPCoord cd)
        {
            return Math.Abs(Math.IEEERemainder(_lon - cd._lon, 360.0)) <= MPUtility.EPSILON;
        }

        internal void Copy(MPCoord from)
        {
            _lat = from._lat;
            _lon = from._lon;
        }

        // become the antipode
        internal void Invert()
        {
            _lat = -_lat;
            _lon = (_lon > 0.0) ? _lon - 180.0 : _lon + 180.0;
        }

        // "lat,lon", as the GML export writes and its import reads back
        public override string ToString()
        {
            return _lat.ToString("R", CultureInfo.InvariantCulture) + "," + _lon.ToString("R", CultureInfo.InvariantCulture);
        }

        public int CompareTo(object obj)
        {
            MPCoord cd = (MPCoord)obj;
            int cmp = _lon.CompareTo(cd._lon);
            return (cmp != 0) ? cmp : _lat.CompareTo(cd._lat);
        }
    }
}

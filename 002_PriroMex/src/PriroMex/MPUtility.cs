/*
 * Holds angle and distance constants plus helpers that band a longitude around a reference and
 * turn a distance into an arc angle in radians.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Interop.MapPoint;

namespace PriroMex {
    internal class MPUtility {

		public MPUtility() {}

		internal const double TWOPI = 6.2831853071795862;
		internal const double HALFPI = 1.5707963267948966;
		internal const double DEG2RAD = 0.017453292519943295;
		internal const double RAD2DEG = 57.29577951308232;
		internal const double NAUTICAL2MILES = 1.1508;
		internal const double RAD2MILES = 3956.1589838193079;
		internal const double MILES2KM = 1609.344;
		internal const double EPSILON = 0.00001;
		internal const double EPSILON_MILES = 0.00069048;

		internal static readonly CultureInfo ciEnglish = new CultureInfo("en-US");

		internal static int ClassifyHemisphere(double lng, double ref_lng) {
			// The difference is folded into -180..180; then -2 means below -90, -1 below 0, 2
			// above 90, else 1, so zero counts as 1; lng 100 with ref -10 gives 110, so 2.
			double d = Math.IEEERemainder(lng - ref_lng, 360.0);
			if (d < -180.0)
				d += 360.0;
			else if (d > 180.0)
				d -= 360.0;
			if (d < -90.0)
				return -2;
			if (d < 0.0)
				return -1;
			if (d > 90.0)
				return 2;
			return 1;
		}

		internal static double FindDistanceRadians(double dist, GeoUnits un) {
			double d = (un == GeoUnits.geoKm) ? 1000.0 : MILES2KM;
			// Metres over 1852 give nautical miles, each one arc minute: 1.852 km gives 1 minute,
			// 1/60 degree, about 0.00029 radians.
			d *= (dist / 1852.0);
			return d * DEG2RAD / 60.0;
        }

        internal static double FindDistanceRadians(double dist, bool un) {
			// Here true selects miles, the reverse sense of the GeoUnits overload's km test.
			double d = (un == true) ? MILES2KM : 1000.0;
			d *= (dist / 1852.0);
			return d * DEG2RAD / 60.0;
		}

	}

}

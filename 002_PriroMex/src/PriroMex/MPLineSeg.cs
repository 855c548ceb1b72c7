using System;

namespace PriroMex
{
    // tracks the line segments for the boundary of a superoverlay
    internal class MPLineSeg
    {
        /// <summary>
        /// The endpoints are private copies, so later changes to the caller's coordinates do not
        /// leave the memos below stale.
        /// </summary>
        private MPCoord _cdA = null;

        private MPCoord _cdB = null;

        // optional: memo to store the GreatCircle values
        // G x,y,z are the Great Circle Plane vector componeents
        private bool _bHaveGreatCircle = false;

        private Double _lfGC_x;
        private Double _lfGC_y;
        private Double _lfGC_z;

        // optional: memo the length of the segment
        private bool _bHaveLength = false;

        private double _lfLength;

        // constructor needs just the 2 points; optional variables are calculated and stored if needed
        internal MPLineSeg(MPCoord a, MPCoord b)
        {
            _cdA = new MPCoord(a);
            _cdB = new MPCoord(b);
            _bHaveGreatCircle = false;
            _bHaveLength = false;
        }

        // copy constructor
        internal MPLineSeg(MPLineSeg seg)
        {
            _cdA = new MPCoord(seg.PointA);
            _cdB = new MPCoord(seg.PointB);
            // The memo flags are copied with the values so the copy never recalculates unless the
            // source had not.
            _bHaveGreatCircle = seg._bHaveGreatCircle;
            if (_bHaveGreatCircle)
            {
                _lfGC_x = seg.GreatCircle_X;
                _lfGC_y = seg.GreatCircle_Y;
                _lfGC_z = seg.GreatCircle_Z;
            }
            _bHaveLength = seg._bHaveLength;
            if (_bHaveLength)
            {
                _lfLength = seg.Length;
            }
        }

        // get a copy of current line, with endpoints flopped
        // NOTE: the great circle vector is negated for the new direction; the length is kept
        internal MPLineSeg CreateReversed()
        {
            // Swapping the endpoints swaps the cross product's order, so the pole flips sign. The
            // plane itself and the length stay the same, so no recalculation is needed.
            MPLineSeg ret = new MPLineSeg(_cdB, _cdA);
            if (_bHaveGreatCircle)
            {
                ret._bHaveGreatCircle = true;
                ret._lfGC_x = -(_lfGC_x);
                ret._lfGC_y = -(_lfGC_y);
                ret._lfGC_z = -(_lfGC_z);
            }
            if (_bHaveLength)
            {
                ret._bHaveLength = true;
                ret._lfLength = _lfLength;
            }

            return ret;
        }

        // properties to provide access to private members
        internal MPCoord PointA
        {
            get
            {
                return _cdA;
            }
        }

        internal MPCoord PointB
        {
            get
            {
                return _cdB;
            }
        }

        internal Double GreatCircle_X
        {
            // Great circle and length are computed lazily on first read and then cached. The
            // endpoints are never reassigned after construction, so the cache stays valid.
            get
            {
                if (!_bHaveGreatCircle)
                {
                    CalculateGreatCircle();
                }
                return _lfGC_x;
            }
        }

        internal Double GreatCircle_Y
        {
            get
            {
                if (!_bHaveGreatCircle)
                {
                    CalculateGreatCircle();
                }
                return _lfGC_y;
            }
        }

        internal Double GreatCircle_Z
        {
            get
            {
                if (!_bHaveGreatCircle)
                {
                    CalculateGreatCircle();
                }
                return _lfGC_z;
            }
        }

        internal Double Length
        {
            get
            {
                if (!_bHaveLength)
                {
                    CalculateLength();
                }
                return _lfLength;
            }
        }

        // optional: memo the length of the segment
        private void CalculateLength()
        {
            _lfLength = _cdA.Distance(_cdB);
            _bHaveLength = true;
        }

        // optional: calculator for the great circle plane vector
        private void CalculateGreatCircle()
        {
            // Components of the cross product of A and B written in sum and difference form. The
            // vector is the pole of the plane through A, B and the centre. A and B must differ and
            // must not be antipodal: then the norm below is zero and the division gives NaN.
            _lfGC_x = ((Math.Sin(_cdA.LatitudeRadians - _cdB.LatitudeRadians)) *
                            (Math.Sin(0.5 * (_cdA.LongitudeRadians + _cdB.LongitudeRadians))) *
                            (Math.Cos(0.5 * (_cdA.LongitudeRadians - _cdB.LongitudeRadians)))) -

                            ((Math.Sin(_cdA.LatitudeRadians + _cdB.LatitudeRadians)) *
                            (Math.Cos(0.5 * (_cdA.LongitudeRadians + _cdB.LongitudeRadians))) *
                            (Math.Sin(0.5 * (_cdA.LongitudeRadians - _cdB.LongitudeRadians))));

            _lfGC_y = ((Math.Sin(_cdA.LatitudeRadians - _cdB.LatitudeRadians)) *
                            (Math.Cos(0.5 * (_cdA.LongitudeRadians + _cdB.LongitudeRadians))) *
                            (Math.Cos(0.5 * (_cdA.LongitudeRadians - _cdB.LongitudeRadians)))) +

                            ((Math.Sin(_cdA.LatitudeRadians + _cdB.LatitudeRadians)) *
                            (Math.Sin(0.5 * (_cdA.LongitudeRadians + _cdB.LongitudeRadians))) *
                            (Math.Sin(0.5 * (_cdA.LongitudeRadians - _cdB.LongitudeRadians))));

            _lfGC_z = Math.Cos(_cdA.LatitudeRadians) * Math.Cos(_cdB.LatitudeRadians) * Math.Sin(_cdA.LongitudeRadians - _cdB.LongitudeRadians);

            // Dividing by the vector norm makes the pole a unit vector, which Intersect and
            // DistanceTo depend on.
            double lfNorm = Math.Sqrt((_lfGC_x * _lfGC_x) + (_lfGC_y * _lfGC_y) + (_lfGC_z * _lfGC_z));

            _lfGC_x /= lfNorm;
            _lfGC_y /= lfNorm;
            _lfGC_z /= lfNorm;

            _bHaveGreatCircle = true;
        }

        // utility to return the intersection as a coordinate
        internal bool Intersect(MPLineSeg b, ref MPCoord i)
        {
            // see if one of the endpoints is close to one of the endpoints of b
            if (_cdA.EquivalentTo(b.PointA) || _cdA.EquivalentTo(b.PointB))
            {
                i.Copy(_cdA);
                return true;
            }
            if (_cdB.EquivalentTo(b.PointA) || _cdB.EquivalentTo(b.PointB))
            {
                i.Copy(_cdB);
                return true;
            }

            // get the great circle components if not already available
            if (!_bHaveGreatCircle)
            {
                CalculateGreatCircle();
            }
            if (!_bHaveLength)
            {
                CalculateLength();
            }

            // calculate the coordinates of the common cross-product for the intersection            
            Double c_x = (GreatCircle_Y * b.GreatCircle_Z) - (b.GreatCircle_Y * GreatCircle_Z);
            Double c_y = (GreatCircle_Z * b.GreatCircle_X) - (b.GreatCircle_Z * GreatCircle_X);
            Double c_z = (GreatCircle_X * b.GreatCircle_Y) - (b.GreatCircle_X * GreatCircle_Y);
            Double lat = (180.0 / Math.PI) * Math.Atan2(c_z, Math.Sqrt((c_x * c_x) + (c_y * c_y)));
            Double lon = (180.0 / Math.PI) * Math.Atan2(-c_y, c_x);

            // and for the anitpodal intersection point as well
            Double lat2 = -lat;
            Double lon2 = lon + 180.0;

            // solve for both points
            MPCoord cd = new MPCoord(lat, lon);

            // test the primary solution
            double distA = _cdA.Distance(cd);
            double distB = cd.Distance(_cdB);
            // A point lies on a segment only if it is closer than the segment's length to both of
            // its ends. The test is strict, so points beyond either end and the endpoints
            // themselves are rejected. The point must pass this test for both segments.
            if (distA < Length && distB < Length)
            {
                Double distC = b.PointA.Distance(cd);
                Double distD = cd.Distance(b.PointB);

                if (distC < b.Length && distD < b.Length)
                {
                    i.Copy(cd);
                    return true;
                }
            }

            // and the antipodal solution
            MPCoord cd2 = new MPCoord(lat2, lon2);

            //  test the antipodal/secondary solution
            distA = _cdA.Distance(cd2);
            distB = cd2.Distance(_cdB);
            if (distA < Length && distB < Length)
            {
                double distC = b.PointA.Distance(cd2);
                double distD = cd2.Distance(b.PointB);

                if (distC < b.Length && distD < b.Length)
                {
                    i.Copy(cd2);
                    return true;
                }
            }

            // Neither candidate lies inside both segments. Parallel planes, where the cross
            // product is zero, also end here.
            return false;
        }

        // compatibility
        internal bool Intersect(MPLineSeg b)
        {
            MPCoord i = new MPCoord();
            return Intersect(b, ref i);
        }

        // same as Intersect, with tests to determine if intersection is even possible for vertical lines
        internal bool IntersectV(MPLineSeg b)
        {
            // if longitudes of both my endpoints are on the same side of the other,
            // then no intersection
            int hA, hB;
            hA = MPUtility.ClassifyHemisphere(PointA.Longitude, b.PointB.Longitude);
            hB = MPUtility.ClassifyHemisphere(PointB.Longitude, b.PointB.Longitude);
            if ((hA * hB) > 0)
            {
                return false;
            }

            // and if longitude delta is more than 180, then no intersection
            if (Math.Abs(hA * hB) == 4)
            {
                return false;
            }

            // if my latitudes are beyond one of those of the vertical, then no intersection
            if (b.PointB.Latitude < 0.0)
            {
                if (PointA.Latitude > b.PointA.Latitude && PointB.Latitude > b.PointA.Latitude)
                {
                    return false;
                }
            }
            else
            {
                if (PointA.Latitude < b.PointA.Latitude && PointB.Latitude < b.PointA.Latitude)
                {
                    return false;
                }
            }

            MPCoord i = new MPCoord();
            return Intersect(b, ref i);
        }

        // utility to determine that a vertical intersects at a given latitude
        internal bool OnLineV(MPCoord cd1)
        {
            if (!cd1.OnMeridian(_cdA))
            {
                return false;
            }

            // handle different directions (check does allow for endpoint (returns true))
            if (_cdB.Latitude > 0.0)
            {
                return (cd1.Latitude + MPUtility.EPSILON) > (_cdA.Latitude);
            }

            return (cd1.Latitude - MPUtility.EPSILON) < (_cdA.Latitude);
        }

        /// <summary>
        /// Returns the angular distance in radians from cd to the nearest point of this segment,
        /// which may be an endpoint.
        /// </summary>
        internal double DistanceTo(MPCoord cd)
        {
            if (!_bHaveGreatCircle)
            {
                CalculateGreatCircle();
            }
            if (!_bHaveLength)
            {
                CalculateLength();
            }

            // to find the closest point on the current segment, we create a new line segment perpendicular
            // to the current line, and passing through the desired point;
            MPLineSeg temp = new MPLineSeg(cd, new MPCoord(GreatCircle_X, GreatCircle_Y, GreatCircle_Z));

            // calculate the coordinates for the great circle components of the intersection
            Double c_x = (GreatCircle_Y * temp.GreatCircle_Z) - (temp.GreatCircle_Y * GreatCircle_Z);
            Double c_y = (GreatCircle_Z * temp.GreatCircle_X) - (temp.GreatCircle_Z * GreatCircle_X);
            Double c_z = (GreatCircle_X * temp.GreatCircle_Y) - (temp.GreatCircle_X * GreatCircle_Y);

            // The cross product gives the foot of the perpendicular only up to sign. Below, the
            // copy more than 90 degrees from cd is replaced by its antipode.
            MPCoord nearest_pt = new MPCoord(c_x, c_y, c_z);
            // go the correct way round the great circle arc
            if (cd.DistanceRadians(nearest_pt) > (Math.PI / 2.0))
            {
                nearest_pt.Invert();
            }

            // test whether the nearest point is actually inside out line
            double lenA = _cdA.Distance(nearest_pt);
            double lenB = nearest_pt.Distance(_cdB);
            // If the foot lies on the segment, the two part lengths add up to the whole. The fixed
            // slack absorbs rounding. A larger sum means the foot is outside, so the nearer
            // endpoint decides.
            if (lenA + lenB > Length + MPUtility.EPSILON_MILES)
            {
                // if not, use the closest end of the line
                double angleA = _cdA.DistanceRadians(cd);
                double angleB = _cdB.DistanceRadians(cd);

                // The result is always an angle in radians, not in the units of Length.
                return ((angleA < angleB) ? angleA : angleB);
            }

            // and return the distance to the nearest point
            return cd.DistanceRadians(nearest_pt);
        }
    }
}

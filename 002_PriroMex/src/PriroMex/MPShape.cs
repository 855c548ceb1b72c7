using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Interop.MapPoint;


namespace PriroMex
{
    internal class MPShape
    {
        private string sName;
        private int nSavedLineColour;
        private int nSavedFillColour;
        private bool bSavedLineVisible;
        private bool bSavedFillVisible;
        private int nSavedLineThickness;
        private int nSavedZOrder;
        private GeoShapeType nShapeType;
        private List<MPCoord> _pnts = new List<MPCoord>();
        private System.Collections.ArrayList _linesegs = new System.Collections.ArrayList();
        private ParameterModel myPM;
        private List<MPCoord> _pntsSimplified;
        private MPCoordSet coordsUsed = new MPCoordSet();

        private bool bClockwise;
        private bool[] bInside2 = null;
        private bool[] bOnEdge2 = null;

        internal bool IsALine
        {
            get
            {
                return (nShapeType == GeoShapeType.geoShapePolyline);
            }
        }

        internal int SavedLineColour
        {
            get
            {
                if (!bSavedLineVisible)
                    return -1;
                return nSavedLineColour;
            }
            set
            {
                // A negative value means invisible. The previous colour is kept so it can be
                // restored later.
                bSavedLineVisible = (value >= 0);
                if (bSavedLineVisible)
                    nSavedLineColour = value;
            }
        }

        internal int SavedFillColour
        {
            get
            {
                if (!bSavedFillVisible)
                    return -1;
                return nSavedFillColour;
            }
            set
            {
                bSavedFillVisible = (value >= 0);
                if (bSavedFillVisible)
                    nSavedFillColour = value;
            }
        }

        internal int SavedLineThickness
        {
            get
            {
                return nSavedLineThickness;
            }
            set
            {
                nSavedLineThickness = value;
            }
        }

        internal int SavedZOrder
        {
            get
            {
                return nSavedZOrder;
            }
            set
            {
                // Values outside 0 to 5 are ignored, so the previous setting is kept.
                if (value >= 0 && value <= 5)
                    nSavedZOrder = value;
            }
        }

        public string Name
        {
            get
            {
                return sName;
            }
        }

        public bool Clockwise
        {
            get
            {
                return bClockwise;
            }
            set
            {
                bClockwise = value;
            }
        }

        public int NumberOfCoords
        {
            get
            {
                if (_pnts != null)
                    return _pnts.Count;
                return 0;
            }
        }

        /// <summary>
        /// Return a copy of the coord at this index, or null if the index is out of range
        /// </summary>
        public MPCoord GetCoord(int idx)
        {
            if (idx < 0 || idx >= _pnts.Count)
                return null;
            return new MPCoord(_pnts[idx]);
        }

        internal List<MPCoord> CopyCoords()
        {
            List<MPCoord> pnts = new List<MPCoord>();
            foreach (MPCoord cd in _pnts)
                pnts.Add(cd);
            return pnts;
        }

        /// <summary>
        /// Create a new shape and save its drawing colours to memory
        /// </summary>
        public MPShape(ParameterModel pm)
        {
            sName = "";

            myPM = pm;
            nSavedLineColour = myPM.NewLineColorOLE;
            bSavedLineVisible = !myPM.NewTransparentLine;
            nSavedLineThickness = myPM.NewLineThickness;
            nSavedFillColour = myPM.NewFillColorOLE;
            bSavedFillVisible = !myPM.NewTransparentFill;
            nSavedZOrder = -1; // New shapes do not change the ZOrder
        }

        /// <summary>
        /// Wrap an existing shape
        /// </summary>
        public MPShape(Shape oShp, ParameterModel pm)
        {
            myPM = pm;

            // A shape with no name is given a fresh one, and the name is written back to the map
            // shape so later lookups by name can find it.
            if (oShp.Name == "" || oShp.Name == null)
            {
                sName = ShapeController.NameFactory.CreateNewName();
                oShp.Name = sName;
            }
            else
                sName = ShapeController.NameFactory.CheckNameIsUnique(oShp);

            nShapeType = oShp.Type;
            if (nShapeType == GeoShapeType.geoShapePolyline)
            { // You can't have a filled Polyline shape. If you switch the Type, you don't want the previous Fill
                nSavedFillColour = 0; // Black
                bSavedFillVisible = false;
            }
            else
            {
                nSavedFillColour = oShp.Fill.ForeColor;
                bSavedFillVisible = oShp.Fill.Visible;
            }

            nSavedLineThickness = oShp.Line.Weight;
            nSavedLineColour = oShp.Line.ForeColor;
            bSavedLineVisible = oShp.Line.Visible;
            nSavedZOrder = -1; // Unknown

            SetMPColorsFromPM(oShp);
        }

        public MPShape(Shape oShp, ParameterModel pm, bool bMarkSelected)
        {
            myPM = pm;

            if (oShp.Name == "" || oShp.Name == null)
            {
                sName = ShapeController.NameFactory.CreateNewName();
                oShp.Name = sName;
            }
            else
                sName = ShapeController.NameFactory.CheckNameIsUnique(oShp);

            nShapeType = oShp.Type;
            if (nShapeType == GeoShapeType.geoShapePolyline)
            { // You can't have a filled Polyline shape. If you switch the Type, you don't want the previous Fill
                nSavedFillColour = 0; // Black
                bSavedFillVisible = false;
            }
            else
            {
                nSavedFillColour = oShp.Fill.ForeColor;
                bSavedFillVisible = oShp.Fill.Visible;
            }

            nSavedLineThickness = oShp.Line.Weight;
            nSavedLineColour = oShp.Line.ForeColor;
            bSavedLineVisible = oShp.Line.Visible;
            nSavedZOrder = -1; // Unknown

            if (bMarkSelected)
                SetMPColorsFromPM(oShp);
        }

        /// <summary>
        /// Wrap up newly created list of points as a shape
        /// </summary>
        protected void FinaliseShape(bool b)
        {
            sName = ShapeController.NameFactory.CreateNewName();
            bClockwise = b;
            CreateEdges();
        }

        /// <summary>
        /// Find the shape on the MapPoint map with this MPShape's name
        /// </summary>
        internal Shape Find_MapPointShape(Map oMap)
        {
            foreach (Shape oShp in oMap.Shapes)
            {
                if (oShp.Name != null && oShp.Name != "" && sName.Equals(oShp.Name))
                {
                    return oShp;
                }
            }
            return null;
        }

        /// <summary>
        /// Find the shape with this name and mark it with the colours shown in the ParameterModel
        /// </summary>
        public void SetColorsFromPM(Map oMap)
        {
            foreach (Shape oShp in oMap.Shapes)
            {
                if (oShp.Name != null && oShp.Name != "" && sName.Equals(oShp.Name))
                {
                    SetMPColorsFromPM(oShp);
                    return;
                }
            }
        }

        private void SetMPColorsFromPM(Shape oShp)
        {
            oShp.Fill.Visible = !myPM.TransparentFill;
            if (!myPM.TransparentFill)
                oShp.Fill.ForeColor = myPM.FillColorOLE;

            oShp.Line.Visible = !myPM.TransparentLine;
            oShp.Line.Weight = myPM.LineThickness;
            if (!myPM.TransparentLine)
                oShp.Line.ForeColor = myPM.LineColorOLE;
        }

        /// <summary>
        /// Restore the un-selected colours to the MapPoint Shape with this name
        /// </summary>
        internal void DeSelect(Map oMap)
        {
            foreach (Shape oShp in oMap.Shapes)
            {
                if (oShp.Name != null && oShp.Name != "" && sName.Equals(oShp.Name))
                {
                    MarkThisShapeAsUnselected(oShp);
                    return;
                }
            }
        }

        internal void MarkThisShapeAsUnselected(Shape oShp)
        {
            oShp.Line.ForeColor = nSavedLineColour;
            oShp.Line.Visible = bSavedLineVisible;
            // Weights of 0 and 1 are both written as 0 here.
            oShp.Line.Weight = (nSavedLineThickness <= 1) ? 0 : nSavedLineThickness;  // 1 and 0 are not options for Line Weight pull down
            oShp.Fill.ForeColor = nSavedFillColour;
            oShp.Fill.Visible = bSavedFillVisible;

            // Z Order is remembered for new shapes
            if (nSavedZOrder >= 0 && nSavedZOrder <= 5)
                oShp.ZOrder((GeoZOrderCmd)nSavedZOrder);
        }

        ///////////////////////////////////
        //  This section iterates through the vector of Coords
        public MPCoord GetFirstCoordinate(out int idx)
        {
            idx = 0;
            if (NumberOfCoords == 0)
                return null;
            else
                return _pnts[idx];
        }

        public MPCoord MoveClockwise(ref int idx)
        {
            if (NumberOfCoords == 0)
            {
                idx = 0;
                return null;
            }
            // Move one vertex to the right along the shape. (On the Map)
            if (bClockwise)
                idx += 1;
            else
                idx -= 1;
            if (idx < 0)
                idx = NumberOfCoords - 1;
            else if (idx >= NumberOfCoords)
                idx = 0;
            return _pnts[idx];
        }

        public MPCoord MoveAntiClockwise(ref int idx)
        {
            if (NumberOfCoords == 0)
            {
                idx = 0;
                return null;
            }
            if (bClockwise)
                idx -= 1;
            else
                idx += 1;
            if (idx < 0)
                idx = NumberOfCoords - 1;
            else if (idx >= NumberOfCoords)
                idx = 0;
            return _pnts[idx];
        }
        public MPLineSeg GetLineSegment(int idx, bool clockwise)
        {
            // The edge list is stored in the shape's defined direction. Asking for the opposite
            // direction returns the next edge reversed, so idx still names the vertex the edge
            // starts from.
            bool bOppositeDirectionToList = (clockwise ^ bClockwise);
            // if we are defining the shape clockwise and we want to measure clockwise, we want the defined side
            // but if we are defining the shape antiClockwise and we also want it clockwise, we want the opposite
            if (bOppositeDirectionToList)
            {
                int nPrev = idx + 1;
                if (nPrev >= NumberOfCoords)
                    nPrev = 0;
                // get the reverse of the preceding MPLineSeg to this idx
                MPLineSeg pls = _linesegs[nPrev] as MPLineSeg;
                // CreateEdges stores edge k as running from point k-1 to point k. Reversing edge
                // idx+1 therefore gives the edge from idx+1 back to idx.
                return pls.CreateReversed();
            }
            return _linesegs[idx] as MPLineSeg;
        }

        /// <summary>
        /// Calculate the edges
        /// </summary>
        private void CreateEdges()
        { // Create line segments for the edges of the shape
            if (_linesegs == null)
                _linesegs = new System.Collections.ArrayList();
            _linesegs.Clear();
            if (_pnts.Count <= 1)
                return;
            // Starting from the last point closes the ring: edge 0 runs from the last point to
            // point 0. With one point or none, the edge list stays empty.
            MPCoord cdprev = _pnts[_pnts.Count - 1];
            for (int i = 0; i < _pnts.Count; i++)
            {
                MPCoord cdthis = _pnts[i];
                _linesegs.Add(new MPLineSeg(cdprev, cdthis));
                cdprev = cdthis;
            }
        }

        /// <summary>
        /// Append a copy of the coord to the list
        /// </summary>
        private void AddCoord(MPCoord cd)
        {
            _pnts.Add(new MPCoord(cd));
        }

        /// <summary>
        /// Create the list of Points from a MapPoint Shape
        /// </summary>
        public void Digitize(Map oMap)
        {
            foreach (Shape oShp in oMap.Shapes)
            {
                if (oShp.Name != null && oShp.Name != "" && sName.Equals(oShp.Name))
                {
                    if (oShp.Type == GeoShapeType.geoShapeAutoShape)
                    {
                        if (oShp.AutoShapeType == GeoAutoShapeType.geoAutoShapeRectangle)
                        {
                            _pnts = DigitizePointsOnly_Rect(oShp, myPM);
                            CreateEdges();
                            bClockwise = true;
                            return;
                        }
                        else if ((oShp.AutoShapeType == GeoAutoShapeType.geoAutoShapeOval) || ((int)oShp.AutoShapeType == 1009))
                        {
                            _pnts = DigitizePointsOnly_Ellipse(oShp, myPM);
                            CreateEdges();
                            bClockwise = false;
                            return;
                        }
                    }

                    // Here we handle lines and ordinary shapes
                    Object[] arrLocns = oShp.Vertices as Object[];
                    _pnts = new List<MPCoord>();

                    double lfSumX = 0;
                    double lfSumY = 0;
                    double lfSumZ = 0;
                    MPCoord cdPrev = null;

                    foreach (Object obj in arrLocns)
                    {
                        Location mploc = obj as Location;
                        MPCoord cd = new MPCoord(mploc);

                        if (cdPrev == null || !cd.FastEquivalentTo(cdPrev))
                        { // Ignore the same point twice
                            _pnts.Add(cd);
                            cdPrev = cd;

                            // The points are summed as 3D unit vectors so that the mean centre
                            // stays right across the ±180 longitude line.
                            lfSumX += Math.Cos(cd.LongitudeRadians) * Math.Cos(cd.LatitudeRadians);
                            lfSumY += Math.Sin(cd.LongitudeRadians) * Math.Cos(cd.LatitudeRadians);
                            lfSumZ += Math.Sin(cd.LatitudeRadians);
                        }
                    }
                    // MP shape list has the last point repeated - remove it
                    if (_pnts[_pnts.Count - 1].FastEquivalentTo(_pnts[0]))
                        _pnts.RemoveAt(_pnts.Count - 1);

                    // To determine whether a shape is clockwise or counter-clockwise we use the Dot Product
                    // of the vector forming the shape
                    double lfCentreLat = (180.0 / Math.PI) * Math.Atan2(lfSumZ, Math.Sqrt(lfSumX * lfSumX + lfSumY * lfSumY));
                    double lfCentreLong = (180.0 / Math.PI) * Math.Atan2(lfSumY, lfSumX);

                    // Pick the centre to be the centre of mass
                    MPCoord cdCentre = new MPCoord(lfCentreLat, lfCentreLong);

                    double lfDot = 0; // Dot product of edges with vertex at centre of mass - 0.5 * vector cross-product

                    int iPt = 0;
                    MPCoord cdOrigin = _pnts[_pnts.Count - 1];
                    MPCoord cd1 = new MPCoord(cdOrigin.Latitude - cdCentre.Latitude, cdOrigin.Longitude - cdCentre.Longitude);
                    iPt = 0;
                    for (; iPt < _pnts.Count; iPt++)
                    {
                        cdOrigin = _pnts[iPt];
                        MPCoord cd2 = new MPCoord(cdOrigin.Latitude - cdCentre.Latitude, cdOrigin.Longitude - cdCentre.Longitude);

                        // Shoelace sum over the offsets from the centre. For example, a square
                        // visited at (0,0),(0,1),(1,1),(1,0) in (lat,long) gives a negative sum,
                        // so it is marked clockwise.
                        lfDot += (cd1.Longitude - cd2.Longitude) * (cd1.Latitude + cd2.Latitude);

                        cd1 = cd2;
                    }
                    bClockwise = (lfDot < 0);
                    CreateEdges();

                    return;
                }
            }
        }

        internal static bool IsClockwise(List<MPCoord> pnts)
        {
            // Fewer than three points have no orientation, so clockwise is the default.
            if (pnts == null || pnts.Count < 3)
                return true;
            double lfSumX = 0, lfSumY = 0, lfSumZ = 0;
            foreach (MPCoord cd in pnts)
            {
                lfSumX += Math.Cos(cd.LongitudeRadians) * Math.Cos(cd.LatitudeRadians);
                lfSumY += Math.Sin(cd.LongitudeRadians) * Math.Cos(cd.LatitudeRadians);
                lfSumZ += Math.Sin(cd.LatitudeRadians);
            }
            double lfCentreLat = (180.0 / Math.PI) * Math.Atan2(lfSumZ, Math.Sqrt(lfSumX * lfSumX + lfSumY * lfSumY));
            double lfCentreLong = (180.0 / Math.PI) * Math.Atan2(lfSumY, lfSumX);
            MPCoord cdCentre = new MPCoord(lfCentreLat, lfCentreLong);
            double lfDot = 0;
            int iPt = 0;
            MPCoord cdOrigin = pnts[pnts.Count - 1];
            MPCoord cd1 = new MPCoord(cdOrigin.Latitude - cdCentre.Latitude, cdOrigin.Longitude - cdCentre.Longitude);
            iPt = 0;
            for (; iPt < pnts.Count; iPt++)
            {
                cdOrigin = pnts[iPt];
                MPCoord cd2 = new MPCoord(cdOrigin.Latitude - cdCentre.Latitude, cdOrigin.Longitude - cdCentre.Longitude);

                lfDot += (cd1.Longitude - cd2.Longitude) * (cd1.Latitude + cd2.Latitude);

                cd1 = cd2;
            }
            return (lfDot < 0);
        }

        /// <summary>
        /// Return a List of the points that defines this MPShape without updating them
        /// </summary>
        public List<MPCoord> DigitizePointsOnly(Map oMap)
        {
            // Find the MapPoint Shape equivalent to this MPShape and translate into a MPShape
            foreach (Shape oShp in oMap.Shapes)
            {
                if (oShp.Name != null && oShp.Name != "" && sName.Equals(oShp.Name))
                {
                    return DigitizeMPPoints(oShp, oMap, myPM);
                }
            }
            return null;
        }

        public static List<MPCoord> DigitizeMPPoints(Shape oShp, Map oMap, ParameterModel myPM)
        {
            if (oShp.Type == GeoShapeType.geoShapeAutoShape)
            {
                if (oShp.AutoShapeType == GeoAutoShapeType.geoAutoShapeRectangle)
                {
                    return DigitizePointsOnly_Rect(oShp, myPM);
                }
                else if ((oShp.AutoShapeType == GeoAutoShapeType.geoAutoShapeOval) || ((int)oShp.AutoShapeType == 1009))
                {
                    return DigitizePointsOnly_Ellipse(oShp, myPM);
                }
            }

            // Here we handle lines and ordinary shapes
            Object[] arrLocns = oShp.Vertices as Object[];
            List<MPCoord> ppnts = new List<MPCoord>();
            MPCoord cdPrev = null;

            foreach (Object obj in arrLocns)
            {
                Location mploc = obj as Location;
                MPCoord cd = new MPCoord(mploc);

                if (cdPrev == null || !cd.FastEquivalentTo(cdPrev))
                { // Ignore the same point twice
                    ppnts.Add(cd);
                    cdPrev = cd;
                }
            }
            // MP shape list has the last point repeated - remove it
            if (ppnts[ppnts.Count - 1].FastEquivalentTo(ppnts[0]))
                ppnts.RemoveAt(ppnts.Count - 1);
            return ppnts;
        }

        internal static List<MPCoord> DigitizePointsOnly_Rect(Shape oRect, ParameterModel myPM)
        {
            List<MPCoord> pnts = new List<MPCoord>();

            MPCoord cdMiddleLeft = new MPCoord(oRect.Location);
            double longhalf = 0.5 * MPUtility.FindDistanceRadians(oRect.Width, oRect.Application.Units);
            double lathalf = 0.5 * MPUtility.FindDistanceRadians(oRect.Height, oRect.Application.Units);
            MPCoord cdTop = cdMiddleLeft.NavigateBearingDistance(0, lathalf);
            MPCoord cdBottom = cdMiddleLeft.NavigateBearingDistance(Math.PI, lathalf);
            MPCoord cdTopLeft = cdTop.NavigateBearingDistance(1.5 * Math.PI, longhalf);
            MPCoord cdTopRight = cdTop.NavigateBearingDistance(0.5 * Math.PI, longhalf);
            MPCoord cdBottomLeft = cdBottom.NavigateBearingDistance(1.5 * Math.PI, longhalf);
            MPCoord cdBottomRight = cdBottom.NavigateBearingDistance(0.5 * Math.PI, longhalf);

            // Each side gets N-1 points. The next side's start point is the corner, so no corner
            // is repeated. A setting of 1 divides by zero and adds no points.
            int nPointSides = myPM.NumberOfPointsPerRectangleSide-1;
            double lfPointSides = nPointSides;
            int ip;
            {
                double lat = cdTopLeft.Latitude;
                double lng = cdTopLeft.Longitude;
                double dlat = (cdTopRight.Latitude - lat) / lfPointSides;
                double dlng = (cdTopRight.Longitude - lng) / lfPointSides;
                for (ip = 0; ip < nPointSides; ip++)
                {
                    pnts.Add(new MPCoord(lat,lng));
                    lat += dlat;
                    lng += dlng;
                }
            }
            {
                double lat = cdTopRight.Latitude;
                double lng = cdTopRight.Longitude;
                double dlat = (cdBottomRight.Latitude - lat) / lfPointSides;
                double dlng = (cdBottomRight.Longitude - lng) / lfPointSides;
                for (ip = 0; ip < nPointSides; ip++)
                {
                    pnts.Add(new MPCoord(lat, lng));
                    lat += dlat;
                    lng += dlng;
                }
            }
            {
                double lat = cdBottomRight.Latitude;
                double lng = cdBottomRight.Longitude;
                double dlat = (cdBottomLeft.Latitude - lat) / lfPointSides;
                double dlng = (cdBottomLeft.Longitude - lng) / lfPointSides;
                for (ip = 0; ip < nPointSides; ip++)
                {
                    pnts.Add(new MPCoord(lat, lng));
                    lat += dlat;
                    lng += dlng;
                }
            }
            {
                double lat = cdBottomLeft.Latitude;
                double lng = cdBottomLeft.Longitude;
                double dlat = (cdTopLeft.Latitude - lat) / lfPointSides;
                double dlng = (cdTopLeft.Longitude - lng) / lfPointSides;
                for (ip = 0; ip < nPointSides; ip++)
                {
                    pnts.Add(new MPCoord(lat, lng));
                    lat += dlat;
                    lng += dlng;
                }
            }
            return pnts;
        }

        internal static List<MPCoord> DigitizePointsOnly_Ellipse(Shape oEllipse, ParameterModel myPM)
        {
            List<MPCoord> pnts = new List<MPCoord>();

            MPCoord cdCentre = new MPCoord(oEllipse.Location);
            double longhalf = 0.5 * MPUtility.FindDistanceRadians(oEllipse.Width, oEllipse.Application.Units);
            double lathalf = 0.5 * MPUtility.FindDistanceRadians(oEllipse.Height, oEllipse.Application.Units);

            // We may need to compress LongWidth since we are on a curved globe
            // But since we are only going half a width then it's the same ignoring curvature
            try
            {
                // A floating-point divide never throws. At a pole this gives infinity rather than
                // reaching the catch.
                longhalf /= Math.Cos(cdCentre.LatitudeRadians);
            }
            catch (DivideByZeroException)
            { // OK, ignore it - we are at the Pole.
            }


            // Step angle chosen so the chord sag stays within the percent error. For example, 1%
            // gives Acos(0.99)*2 ≈ 0.283 rad, which is about 22 points.
            double dAngle = 2.0 * Math.Acos(1.0 - 0.01 * myPM.MaxCirclePercentError);
            int nPoints = (int)(0.5 + (2.0 * Math.PI / dAngle));
            double ang = 0;

            for (int i = 0; i < nPoints; i++)
            {
                pnts.Add(new MPCoord(cdCentre.Latitude + (180.0 / Math.PI) * lathalf * Math.Sin(ang), cdCentre.Longitude + (180.0 / Math.PI) * longhalf * Math.Cos(ang)));
                ang += dAngle;
            }

            return pnts;
        }

        /// <summary>
        /// Delete the Map Point Shape equivalent to MPShape that has been deleted from MP-SuperShape
        /// </summary>
        public void DeleteMapPointShape(Map oMap)
        { // Find the equivalenet MapPoint Shape and delete it
            foreach (Shape oShp in oMap.Shapes)
            {
                if (oShp.Name != null && oShp.Name != "" && sName.Equals(oShp.Name))
                {
                    oShp.Delete();
                    return;
                }
            }
        }

        /// <summary>
        /// Draw the MPShape on the map as a Polyline tracing the outlinne
        /// </summary>
        public void Plot(Map oMap, bool bMarkAsSelected)
        {
            // One extra slot repeats the first location so the polyline closes. With no
            // coordinates, loc[0] is null.
            Location[] loc = new Location[NumberOfCoords + 1];
            for (int i = 0; i < NumberOfCoords; i++)
            {
                MPCoord cd = _pnts[i];
                loc[i] = oMap.GetLocation(cd.Latitude, cd.Longitude, 100);
            }
            // Need to close the shape back to the first point
            loc[NumberOfCoords] = loc[0];
            Shape oShpNew = oMap.Shapes.AddPolyline(loc);
            if (bMarkAsSelected)
                SetMPColorsFromPM(oShpNew);
            else
                MarkThisShapeAsUnselected(oShpNew);

            // The name is made unique after plotting, and the new map shape is given it so later
            // lookups by name find it.
            sName = ShapeController.NameFactory.CheckNameIsUnique(Name);
            oShpNew.Name = sName;
        }

        public void Plot(Map oMap)
        {
            Plot(oMap, true);
        }


        ///////////////////////////////////////////////////////
        //  Geometry & overlap functions

        /// <summary>
        /// Return TRUE iff the test point is on the boundary of this shape
        /// </summary>
        internal bool OnEdge(MPCoord test_cd)
        {
            if (NumberOfCoords == 0)
                return false;
            MPCoord O = _pnts[NumberOfCoords - 1];
            for (int i = 0; i < NumberOfCoords; i++)
            {
                MPCoord P = _pnts[i];
                if (P.EquivalentTo(test_cd))
                    return true;
                // if AP+BP=AB then P is in line with A and B
                double AB = P.Distance(O);
                double AP = test_cd.Distance(P);
                // EPSILON_MILES is the tolerance for distances in these units. It is used both to
                // prune far edges and to accept A+P+B as collinear.
                if (AP <= AB + MPUtility.EPSILON_MILES)
                {
                    double PB = test_cd.Distance(O);
                    if (Math.Abs(AP+PB-AB) < MPUtility.EPSILON_MILES)
                        return true;
                }
                O = P;
            }
            return false;
        }

        /// <summary>
        /// Return true iff any edge of this shape intersects any edge of the given shape
        /// </summary>
        private bool DoAnyEdgesOverlap(MPShape shape2)
        {
            bool bIntersect = false;
            int j;
            MPLineSeg ls2;
            MPLineSeg ls1;
            for (int i = 0; i < shape2.NumberOfCoords && !bIntersect; i++)
            {
                ls2 = shape2._linesegs[i] as MPLineSeg;
                for (j = 0; j < NumberOfCoords && !bIntersect; j++)
                {
                    ls1 = _linesegs[j] as MPLineSeg;
                    bIntersect = ls2.Intersect(ls1);
                }
            }
            return bIntersect;
        }

        private enum Overlap { NONE, OVERLAP, B_INCLUDES_A, A_INCLUDES_B };

        /// <summary>
        /// Determine the relationship between this shape and another:
        /// they do not overlap;they overlap; this shape contains the other; the other shape contains this one
        /// </summary>
        private Overlap DetectOverlap(MPShape shape2, out bool bNoExternalPointsInA)
        {
            // Fills bInside2 and bOnEdge2 for each vertex of this shape. UnionWith, IntersectWith
            // and CreateIntersectShape depend on those arrays.
            bNoExternalPointsInA = false;
            bInside2 = new bool[NumberOfCoords];
            bOnEdge2 = new bool[NumberOfCoords];
            int i;
            bool at_least_one_vertex_inside = false;
            bool all_vertices_inside = true;
            for (i = 0; i < NumberOfCoords; i++)
            {
                bInside2[i] = shape2.Contains(_pnts[i]);
                at_least_one_vertex_inside = at_least_one_vertex_inside || bInside2[i];
                all_vertices_inside = all_vertices_inside && bInside2[i];
                bOnEdge2[i] = shape2.OnEdge(_pnts[i]);
            }
            if (!at_least_one_vertex_inside)
            { // No vertices of this shape are inside the other shape
                // That could mean they don't overlap
                //   or it could mean that an edge of the other shape intersects an edge of this one
                at_least_one_vertex_inside = DoAnyEdgesOverlap(shape2);
                if (!at_least_one_vertex_inside)
                { // No vertices are inside the other shape and so no edges cross - either no overlap
                  //  or this shape wholly contains the other shape or the reverse
                    if (Contains(shape2.GetCoord(0)))
                    {
                        return Overlap.A_INCLUDES_B;
                    }
                    return Overlap.NONE;
                }
            }
            else if (all_vertices_inside)
            { // All vertices of this shape are in other shape - could mean one shape wholely contained
              //   by the other, or that they are complementary crossed shapes
                at_least_one_vertex_inside = DoAnyEdgesOverlap(shape2);
                if (!at_least_one_vertex_inside)
                { // This shape is wholly included in the other shape. No intersection
                    return Overlap.B_INCLUDES_A;
                }
                else
                {
                    // Every vertex is inside shape2 yet edges still cross. The trace must then
                    // start on shape2, because this shape has no outside vertex.
                    bNoExternalPointsInA = true;
                }

            }
            return Overlap.OVERLAP;
        }

        public void CopyShape(MPShape shp)
        {
            sName = shp.Name;
            nSavedLineColour = shp.nSavedLineColour;
            nSavedFillColour = shp.nSavedFillColour;
            bSavedLineVisible = shp.bSavedLineVisible;
            bSavedFillVisible = shp.bSavedFillVisible;
            myPM = shp.myPM;
            bClockwise = shp.Clockwise;
            _pnts.Clear();
            for (int i = 0; i < shp.NumberOfCoords; i++)
                _pnts.Add(shp.GetCoord(i));
            CreateEdges();
        }

        /// <summary>
        /// Return TRUE iff the test point is inside the shape
        /// </summary>
        public bool Contains(MPCoord cd)
        {
            // Count the edges to the North and South
            int nNorth = 0;
            int nSouth = 0;
            int i;
            for (i = 0; i < NumberOfCoords; i++)
            {
                if (_pnts[i].Latitude > 0)
                    nNorth++;
                else
                    nSouth++;
            }
            // Create a line semgnt to eh nearest pole
            MPCoord cdPole = new MPCoord((nSouth < nNorth) ? -90 : 90, cd.Longitude);
            MPLineSeg ls = new MPLineSeg(cd, cdPole);
            int n = 0; // The number of edges of the polgon this line passes through
            int idxStart = NumberOfCoords - 1, idx = 0;

            // Start from the first vertex that is not on the meridian of the test point
            for (i = NumberOfCoords - 1; i >= 0; i--)
            {
                if (!cd.OnMeridian(_pnts[i]))
                {
                    idxStart = i;
                    idx = (idxStart + 1) % NumberOfCoords;
                }
            }

            bool bLastCollision = false;
            for (int j = 0; j < NumberOfCoords; j++)
            {
                i = (idx + j) % NumberOfCoords;
                MPLineSeg edge = new MPLineSeg(_pnts[i], _pnts[idxStart]);
                // Consecutive vertices that fall on the ray are merged. Only the first edge
                // leaving that run is checked to see whether it truly crosses, by comparing the
                // longitude signs of its ends.
                if (!ls.OnLineV(edge.PointA)) // any number of edges lining up with our line should only count once
                {
                    idxStart = i;
                    if (bLastCollision) // Cancel out last collision counted and check
                    {
                        bLastCollision = false;
                        if (System.Math.Sign(edge.PointA.Longitude - cd.Longitude) * System.Math.Sign(edge.PointB.Longitude - cd.Longitude) < 0)
                            n++;
                    }
                    else if (edge.IntersectV(ls))
                        n++;                   
                }
                else
                    bLastCollision = true;  
            }

            // An odd number of crossings means the point is inside.
            return (n % 2) == 1;
        }


        /// <summary>
        /// Find the first intersection of the line from the shape in a clockwise sense
        /// Return the index of the first intersection or -1 if ther are none
        /// Set the point of intersection on output.
        /// </summary>
        public int IntersectWithLine(MPLineSeg lnLine, ref MPCoord icd)
        {
            int idx = -1;
            MPCoord icdOut = null;
            MPCoord icdTest = new MPCoord();
            double lfSmallestDist = 0;
            int idxStart;
            GetFirstCoordinate(out idxStart);
            int idxEdge = idxStart;
            // One full clockwise circuit of this shape, starting and ending at vertex 0.
            do
            {
                MPCoord cd1 = MoveClockwise(ref idxEdge);
                MPLineSeg ls2 = GetLineSegment(idxEdge, true);

                if (cd1.EquivalentTo(lnLine.PointB))
                { // This is the end of the linesegnent that defines the inside
                  // check the edge doesn't coincide with lnLine
                    double lfDist = lnLine.Length;
                    // Only an edge ending exactly on the line's end point is taken as a hit. The
                    // closest such hit wins, and idx moves on one vertex so the trace continues
                    // beyond it.
                    if (lfDist > MPUtility.EPSILON_MILES && (idx < 0 || lfDist < lfSmallestDist))
                    {
                        lfSmallestDist = lfDist;
                        icdOut = new MPCoord(lnLine.PointB);
                        idx = idxEdge;
                        MoveClockwise(ref idx);
                    }
                    continue;
                }
                else if (cd1.EquivalentTo(lnLine.PointA))
                { // This is the start of the linesegnent hence we want to ignore this  and continue
                    continue;
                }
                if (lnLine.Intersect(ls2, ref icdTest))
                {
                    double lfDist = lnLine.PointA.Distance(icdTest);
                    // Hits at the line's own start point, within the tolerance, are ignored so the
                    // trace does not find the crossing it has just left.
                    if (lfDist > MPUtility.EPSILON_MILES) // Ignore intersection with the vertex first in the line segment
                    { // find the shortest distance
                        if (idx < 0 || lfDist < lfSmallestDist)
                        {
                            lfSmallestDist = lfDist;
                            icdOut = new MPCoord(icdTest);
                            idx = idxEdge;
                        }
                    }
                }
            }
            while (idxEdge != idxStart);

            if (idx >= 0)
                icd = icdOut; // Set the point of intersection of the inner shape with the boundary
            return idx;
        }


        /// <summary>
        /// Find the first intersection of the line from the shape in a clockwise sense
        /// Return the index of the first intersection or -1 if ther are none
        /// Set the point of intersection on output.
        /// </summary>
        public int IntersectWithLine(MPLineSeg lnLine, ref MPCoord icd, ref MPCoordSet avoid)
        {
            int idx = -1;
            MPCoord icdOut = null;
            MPCoord icdTest = new MPCoord();
            double lfSmallestDist = 0;
            int idxStart;
            GetFirstCoordinate(out idxStart);
            int idxEdge = idxStart;
            do
            {
                MPCoord cd1 = MoveClockwise(ref idxEdge);
                MPLineSeg ls2 = GetLineSegment(idxEdge, true);

                if (cd1.EquivalentTo(lnLine.PointB))
                { // This is the end of the linesegnent that defines the inside
                  // check the edge doesn't coincide with lnLine
                    if (avoid.Contains(lnLine.PointB) < 0)
                    {
                        double lfDist = lnLine.Length;
                        if (lfDist > MPUtility.EPSILON_MILES && (idx < 0 || lfDist < lfSmallestDist))
                        {
                            lfSmallestDist = lfDist;
                            icdOut = new MPCoord(lnLine.PointB);
                            idx = idxEdge;
                            MoveClockwise(ref idx);
                        }
                    }
                    continue;
                }
                else if (cd1.EquivalentTo(lnLine.PointA))
                { // This is the start of the linesegnent hence we want to ignore this  and continue
                    continue;
                }
                if (lnLine.Intersect(ls2, ref icdTest))
                {
                    if (avoid.Contains( icdTest) < 0)
                    {
                        double lfDist = lnLine.PointA.Distance(icdTest);
                        if (lfDist > MPUtility.EPSILON_MILES) // Ignore intersection with the vertex first in the line segment
                        { // find the shortest distance
                            if (idx < 0 || lfDist < lfSmallestDist)
                            {
                                lfSmallestDist = lfDist;
                                icdOut = new MPCoord(icdTest);
                                idx = idxEdge;
                            }
                        }
                    }
                }
            }
            while (idxEdge != idxStart);

            if (idx >= 0)
                icd = icdOut; // Set the point of intersection of the inner shape with the boundary
            return idx;
        }


        /// <summary>
        /// IS this shape the union of it and the given other shape
        /// </summary>
        public bool UnionWith(MPShape shape2)
        {
            bool bNoExternalPointsInA = false;
            int i = 0;
            Overlap olap = DetectOverlap(shape2, out bNoExternalPointsInA);
            coordsUsed.Clear();

            switch (olap)
            {
                case Overlap.NONE:
                    return false;
                case Overlap.A_INCLUDES_B:
                    // This shape already covers shape2, so the union is this shape unchanged.
                    return true; // Keep this unchanged.
                case Overlap.B_INCLUDES_A:
                    // The union is shape2, so its points, colours and name are copied into this
                    // shape.
                    CopyShape(shape2);
                    return true; // This shape is explicitly included in the other shape
                case Overlap.OVERLAP:
                    break;
            }

            List<MPCoord> pnts2 = new List<MPCoord>();
            try
            {

                if (!bNoExternalPointsInA)
                { // Find a good vertex to start with - it must lie outside shape2
                    // Skip every vertex that lies inside or on shape2 so the walk starts on the
                    // outer boundary. If none qualifies, i ends at NumberOfCoords, and this is
                    // only expected when bNoExternalPointsInA is true, because then the search is
                    // skipped.
                    for (i = 0; i < NumberOfCoords && (bInside2[i] || bOnEdge2[i]); i++) ;
                }
                int idxStart = i;

                // Run through the vertices of each polygon
                bool bOnShape1 = bNoExternalPointsInA; // FALSE - 1st on this shape, TRUE - 1st on shape2
                MPShape psh1 = bOnShape1 ? shape2 : this;
                MPShape psh2 = bOnShape1 ? this : shape2;
                MPCoord cd2;
                MPCoord icd = new MPCoord();

                MPCoord cd = psh1.GetCoord(idxStart);
                do
                {
                    cd2 = psh1.MoveClockwise(ref i); // Next vertex along this shape

                    // Create the edge of the polygon
                    MPLineSeg ls = new MPLineSeg(cd, cd2);

                    // Find an intersection of this line on the other shape
                    int j = psh2.IntersectWithLine(ls, ref icd);
                    while (j >= 0)
                    {
                        // coordsUsed.Add returns true when the point is already in the set.
                        // Meeting an intersection or vertex a second time means the trace has
                        // started to go round again, so it is aborted.
                        if (coordsUsed.Add(icd))
                            throw new Exception_EndlessLoop();
                        pnts2.Add(new MPCoord(icd));

                        // Continue from the point of intersection
                        cd2 = psh2.GetCoord(j);
                        cd = new MPCoord(icd);
                        ls = new MPLineSeg(cd, cd2);
                        bOnShape1 = !bOnShape1;
                        psh1 = bOnShape1 ? shape2 : this;
                        psh2 = bOnShape1 ? this : shape2;

                        i = j;
                        j = psh2.IntersectWithLine(ls, ref icd);
                    }

                    // Record the vertex
                    if (coordsUsed.Add(cd2))
                        throw new Exception_EndlessLoop();
                    pnts2.Add(cd2);
                    cd = new MPCoord(cd2);
                }
                while (i != idxStart || bNoExternalPointsInA != bOnShape1);
            } // try
            catch (Exception_EndlessLoop)
            {
                System.Windows.Forms.MessageBox.Show(null, "A probable loop has been detected during the Union operation. The resulting shape may be incorrect.\nPlease report the problem at http://www.mapaddin-support.example/contact/form.php. We will need a copy of your map file.", "PriroMex: Internal Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Even after a detected loop, the partial trace is kept as the new outline.
            _pnts = pnts2;
            bClockwise = true; // for a counter-clockwise boundary
            CreateEdges();

            coordsUsed.Clear();
            // These per-vertex flags only apply to the shape2 tested in DetectOverlap. They are
            // cleared so they are not reused against a different shape.
            bInside2 = null;
            bOnEdge2 = null;
            return true;
        }

        private MPShape CreateIntersectShape(MPShape shp1, MPShape shp2, MPCoordSet intersectionsUsed, int idx1, int idx2, MPCoord intersection)
        {
            MPShape intersect = new MPShape(myPM);

            bool bEndOfShape = false;
            coordsUsed.Clear();
            // The starting intersection is seeded into coordsUsed. Reaching it again on the trace
            // marks the end of this piece rather than an error.
            intersect.AddCoord(intersection);
            coordsUsed.Add(intersection);
            try
            {
                int i;

                // Run through the vertices of each polygon
                bool bOnShape1 = false;
                MPShape psh1 = shp1;
                MPShape psh2 = shp2;
                MPCoord cd2;
                MPCoord icd = new MPCoord();

                MPCoord cd = new MPCoord(intersection);

                // Find the vertex BEFORE this
                i = idx1;
                // When the intersection is not exactly on vertex i, step back one vertex. The next
                // MoveClockwise then returns vertex i as the end of the first edge.
                if (!psh1.GetCoord(i).EquivalentTo(intersection))
                    psh1.MoveAntiClockwise(ref i);

                // The start vertex lies on shape2's edge. If the next vertex is clearly outside,
                // the shapes only touch along a top or bottom edge and no intersection piece
                // starts here.
                if (bOnEdge2[i])
                {
                    // if we also need to check the next vertex along the shape is outside the other shape
                    // (bOnEdge2[i] is not reliable.)
                    int j = idx1;
                    shp1.MoveClockwise(ref j);
                    if (!bOnEdge2[j] && !bInside2[j])
                    { // This is the top or bottom edge. Stop here!
                        intersectionsUsed.Add(intersection);
                        return null;
                    }
                }

                while (true)
                {
                    cd2 = psh1.MoveClockwise(ref i); // Next vertex along this shape

                    // Create the edge of the polygon
                    MPLineSeg ls = new MPLineSeg(cd, cd2);

                    // Find an intersection of this line on the other shape
                    int j = psh2.IntersectWithLine(ls, ref icd);
                    while (j >= 0)
                    {
                        // Every crossing passed is recorded, so the outer loop in IntersectWith
                        // does not start another piece from the same point.
                        intersectionsUsed.Add(icd);
                        // A repeated intersection here is normal. It means the loop has closed
                        // back on the start of this piece, so the trace stops instead of throwing.
                        if (coordsUsed.Add(icd))
                        {
                            bEndOfShape = true;
                            break;
                        }
                        intersect.AddCoord(new MPCoord(icd));

                        // Continue from the point of intersection
                        cd2 = psh2.GetCoord(j);
                        cd = new MPCoord(icd);
                        ls = new MPLineSeg(cd, cd2);
                        bOnShape1 = !bOnShape1;
                        psh1 = bOnShape1 ? shp2 : shp1;
                        psh2 = bOnShape1 ? shp1 : shp2;

                        i = j;
                        j = psh2.IntersectWithLine(ls, ref icd);
                    }
                    if (bEndOfShape)
                        break;

                    // Record the vertex
                    bool bRecordVertex = !cd2.EquivalentTo(icd);
                    if (coordsUsed.Add(cd2))
                    {
                        if (bRecordVertex)
                            throw new Exception_EndlessLoop();
                    }
                    if (bRecordVertex)
                        intersect.AddCoord(cd2);

                    cd = new MPCoord(cd2);
                }

            } // try
            catch (Exception_EndlessLoop)
            {
                System.Windows.Forms.MessageBox.Show(null, "A probable loop has been detected during the Intersect operation. The resulting shape may be incorrect.\nPlease report the problem at http://www.mapaddin-support.example/contact/form.php. We will need a copy of your map file.", "PriroMex: Internal Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            } // catch

            // Fewer than three points cannot form a polygon, so such a piece is dropped.
            if (intersect.NumberOfCoords < 3)
                intersect = null;
            else
                intersect.FinaliseShape(true); // for a counter-clockwise boundary

            return intersect;
        }

        public void IntersectWith(MPShape shape2, Hashtable output_shapes)
        {
            bool bNoExternalPointsInA = false;
            int i = 0;
            Overlap olap = DetectOverlap(shape2, out bNoExternalPointsInA);

            switch (olap)
            {
                case Overlap.NONE:
                    return;
                case Overlap.A_INCLUDES_B:
                    // Only the contained shape is added, keyed by its name. Hashtable.Add throws
                    // if that name is already a key in output_shapes.
                    output_shapes.Add(shape2.Name, shape2); // This shape is totally included in shape2
                    return;
                case Overlap.B_INCLUDES_A:
                    output_shapes.Add(Name, this); // This shape is explicitly included in shape2
                    return;
                case Overlap.OVERLAP:
                    break;
            }

            if (!bNoExternalPointsInA)
            { // Find a good vertex to start with - it must lie outside shape2
                // As in UnionWith, pick a start vertex outside shape2. This loop leaves i at
                // NumberOfCoords when every vertex is inside or on the edge.
                for (i = 0; i < NumberOfCoords && (bInside2[i] || bOnEdge2[i]); i++) ;
            }

            int idxStartPhase1 = i;
            bool bOnShape1 = bNoExternalPointsInA; // FALSE - 1st on this shape, TRUE - 1st on shape2
            MPShape psh1 = bOnShape1 ? shape2 : this;
            MPShape psh2 = bOnShape1 ? this : shape2;
            MPCoord icd = new MPCoord();

            MPCoordSet intersectionsUsed = new MPCoordSet();
            do
            {
                // Each pass moves one vertex along psh1 and tests the edge ending there. The loop
                // stops after one full circuit of psh1 back to the start index.
                psh1.MoveClockwise(ref i); // Next vertex along this shape

                // Create the edge of the polygon
                MPLineSeg ls = psh1.GetLineSegment(i, true);

                // Find an intersection of this line on the other shape, skipping those already used
                int j = psh2.IntersectWithLine(ls, ref icd, ref intersectionsUsed);
                if (j >= 0)
                { // we have found an intersection
                    // create the new shape starting from the first intersection
                    MPShape mp = CreateIntersectShape(psh1, psh2, intersectionsUsed, i, j, icd);
                    if (mp != null)
                    {
                        output_shapes.Add(mp.Name, mp);
                    }
                }
            }
            while (i != idxStartPhase1);
            coordsUsed.Clear();
            bInside2 = null;
            bOnEdge2 = null;
        }

        /// <summary>
        /// Increase the size of this shape by this distance
        /// Must re-create the edge segments
        /// </summary>
        internal void ExpandShape(double dist, GeoUnits un)
        {
            double radDist = MPUtility.FindDistanceRadians(dist, un);
            int n = _pnts.Count;
            List<MPCoord> pntsExpanded = new List<MPCoord>();
            for (int i = 0; i < n; i++)
            {
                // The neighbours wrap around the ring, so vertex 0 uses the last vertex as the one
                // behind it.
                MPCoord cdBehind = _pnts[(i - 1 + n) % n];
                MPCoord cdThis = _pnts[i];
                MPCoord cdNext = _pnts[(i + 1) % n];

                // Find the bearings to the adjacent vertices
                double brg1 = cdThis.Bearing(cdBehind);
                double brg2 = cdThis.Bearing(cdNext);
                if (brg1 < 0.0) brg1 += 2.0 * Math.PI;
                if (brg2 < 0.0) brg2 += 2.0 * Math.PI;
                // Find the angle from 1 -> 0 -> 2
                double brg3;
                double diff = Math.Abs(brg2 - brg1);
                // The bisector of the two bearings. When they are more than π apart, the average
                // is taken across the 0 and 2π wrap.
                if (diff < Math.PI)
                    brg3 = 0.5 * (brg1 + brg2);
                else
                {
                    diff = 2.0 * Math.PI - diff;
                    brg3 = (0.5 * (brg1 + brg2 + 2.0 * Math.PI) % (2.0 * Math.PI));
                }

                // Create new vertex for this shape - Displace this much along angle bearings (through 180 degress)
                double brg4 = (brg3 + Math.PI) % (2.0 * Math.PI);

                double dist2;
                if (diff < MPUtility.EPSILON)
                    dist2 = radDist;
                else
                    dist2 = radDist / Math.Sin(0.5 * diff);
                pntsExpanded.Add(cdThis.NavigateBearingDistance(brg4, dist2));
            }
            _pnts = pntsExpanded;
            CreateEdges();
        }

        ///////////////////////////////////////////////////////
        //  Convex Hull - find finite set of edges that encompasses 
        //  a given set of points

        /// <summary>
        /// Internal function called by CreateConvexHull to set some points beyond a simple
        /// box outside the convex hull
        /// </summary>
        private int ConvexHull_PreProcess(MPCoordSet myCoords, out bool[] bAvailable)
        {
            int N = myCoords.Size;
            bAvailable = new bool[N];

            MPCoord cdW = myCoords[0], cdE = myCoords[0], cdN = myCoords[0], cdS = myCoords[0], cdStart = myCoords[0];
            int idxStart = 0, idxW = 0, idxE = 0, idxN = 0, idxS = 0;

            for (int i = 0; i < N; i++)
            {
                bAvailable[i] = false;
                if (i > 0)
                {
                    MPCoord cd = myCoords[i];
                    if (cd.Longitude < cdW.Longitude)
                    {
                        cdW = cd;
                        idxW = i;
                    }
                    if (cd.Longitude > cdE.Longitude)
                    {
                        cdE = cd;
                        idxE = i;
                    }
                    if (cd.Latitude > cdN.Latitude)
                    {
                        cdN = cd;
                        idxN = i;
                    }
                    if (cd.Latitude < cdS.Latitude)
                    {
                        cdS = cd;
                        idxS = i;
                    }
                    // Find the leftmost point heading north
                    // In almost all shapes, this point is a boundary point
                    // To fix small problems with precision, add a slightly odd rule
                    if (cd.Longitude < cdStart.Longitude + MPUtility.EPSILON)
                    {
                        if (cd.Longitude < cdStart.Longitude - MPUtility.EPSILON || cd.Latitude > cdStart.Latitude)
                        {
                            cdStart = cd;
                            idxStart = i;
                        }
                    }
                }
            }

            // Create a small shape containing all the points
            MPShape shp = new MPShape(myPM);
            shp.AddCoord(cdW);
            shp.AddCoord(cdN);
            shp.AddCoord(cdE);
            shp.AddCoord(cdS);
            shp.FinaliseShape(true);
            // First disable all points in the centre of the shape
            for (int i = 0; i < N; i++)
                bAvailable[i] = false;
            // They are reenabled by the next line
            bAvailable[idxW] = true;
            bAvailable[idxE] = true;
            bAvailable[idxN] = true;
            bAvailable[idxS] = true;
            // Points strictly inside the W-N-E-S quadrilateral cannot be on the hull, so they are
            // skipped in the bearing search.
            for (int i = 0; i < N; i++)
            {
                if (bAvailable[i])
                    continue;
                MPCoord cd = myCoords[i];
                if (!shp.Contains(cd))
                    bAvailable[i] = true;
            }
            return idxStart;
        }

        internal bool CreateConvexHull(MPCoordSet myCoords)
        {
            bool[] bAvailable;
            int idx = ConvexHull_PreProcess(myCoords, out bAvailable);

            _pnts.Clear();
            int nCount = myCoords.Size;
            double brgPrev = 0;

            int i = idx;
            do
            {
                MPCoord cd = myCoords[i];
                int idxNext = -1;
                double lfBrg2 = 2 * Math.PI;
                for (int j = 0; j < nCount; j++)
                {
                    if (bAvailable[j] && j != i)
                    {
                        double brg = cd.Bearing(myCoords[j]);
                        // Gift wrapping: the next hull point has the smallest bearing greater than
                        // brgPrev. This turns steadily clockwise from north. The start point due north
                        // (bearing 0) closes the walk.
                        if ((brg > brgPrev || (j == idx && brg == 0)) && brg < lfBrg2)
                        {
                            lfBrg2 = brg;
                            idxNext = j;
                        }
                    }
                }
                // No remaining candidate ends the hull early. The points collected so far are
                // kept.
                if (idxNext < 0)
                    break;
                // The bearing floor is relaxed by 90 degrees, so the next turn may be less sharp
                // than this edge's bearing.
                brgPrev = Math.Max(0,lfBrg2 - 0.5 * Math.PI);
                i = idxNext;
                AddCoord(myCoords[i]);
                // Each hull point is used only once. The start point stays unavailable until the
                // loop returns to idx.
                bAvailable[i] = false;
            } while (i != idx);

            FinaliseShape(true);
            return true;
        }


        ///////////////////////////////////////
        //  Simplification

        /// <summary>
        /// Modified Douglas-Peucker Algorithm - Reduces the number of points in a shape, while maintaining
        /// the visual fidelity of the overall shape. Good candidate for divide and conquer.
        /// </summary>
        private void SimplifySegment(List<MPCoord> _pntsIN, int iBegin, int iEnd, double lfTolerance, ref List<MPCoord> _pntsOUT)
        {
            if (iBegin >= iEnd)
                return;
            if (iBegin + 1 == iEnd)
            { // Two remaining points - needs no checking
                // Each call appends only its end point. The caller adds the very first point, so
                // no point is duplicated.
                _pntsOUT.Add(_pntsIN[iEnd]);
                return;
            }
            // Find the point of maximum distance from the line
            int idx;
            MPLineSeg ls = new MPLineSeg(_pntsIN[iBegin], _pntsIN[iEnd]);
            double maxDist = 0;
            int pointFurthestAway = -1;
            for (idx = iBegin + 1; idx < iEnd; idx++)
            {
                // Distances are measured to this shape's own _pnts rather than _pntsIN. The two
                // lists are the same only when called with _pnts, which is how CalcSimplify calls
                // it.
                double dist = ls.DistanceTo(_pnts[idx]);
                if (dist > maxDist)
                {
                    maxDist = dist;
                    pointFurthestAway = idx;
                }
            }
            // TOLERANCE
            // If max distance is less than tolerance
            if (maxDist < lfTolerance)
            {
                _pntsOUT.Add(_pntsIN[iEnd]);
                return;
            }

            // Decide where to split - at the point respesenting the greatest
            // error to the true shape
            SimplifySegment(_pntsIN, iBegin, pointFurthestAway, lfTolerance, ref _pntsOUT);
            SimplifySegment(_pntsIN, pointFurthestAway, iEnd, lfTolerance, ref _pntsOUT);
        }

        internal int CalcSimplify(double lfTolerance, bool bMiles)
        {
            double newLfTolerance = MPUtility.FindDistanceRadians(lfTolerance, bMiles);
            if (_pnts.Count < 3)
            {
                _pntsSimplified = new List<MPCoord>(_pnts);
                return _pnts.Count;
            }

            _pntsSimplified = new List<MPCoord>();

            // The output starts with point 0. Every SimplifySegment call then adds the end of its
            // span.
            _pntsSimplified.Add(_pnts[0]);
            SimplifySegment(_pnts, 0, _pnts.Count - 1, newLfTolerance, ref _pntsSimplified);

            // Check the shape is closed
            if (_pntsSimplified.Count >= 3)
            { // Make sure it is a ring connecting back to the origin
                MPLineSeg ls = new MPLineSeg(_pntsSimplified[_pntsSimplified.Count - 2], _pntsSimplified[0]);
                // When the last point lies within tolerance of the closing edge, it is dropped.
                if (ls.DistanceTo(_pntsSimplified[_pntsSimplified.Count - 1]) < newLfTolerance)
                {
                    _pntsSimplified.RemoveAt(_pntsSimplified.Count - 1);
                }
            }

            // Check the shape isn't self-overlapping
            if (_pntsSimplified.Count < 3)
                return _pntsSimplified.Count;

            ArrayList lines = new ArrayList();
            MPCoord cdPrev = _pntsSimplified[_pntsSimplified.Count - 1];

            for (int i = 0; i < _pntsSimplified.Count; i++)
            {
                MPCoord cdThis = _pntsSimplified[i];
                lines.Add(new MPLineSeg(cdPrev, cdThis));
                cdPrev = cdThis;
            }

            for (int i = 0; i < lines.Count - 1; i++)
            {
                MPLineSeg ls1 = lines[i] as MPLineSeg;
                // Adjacent edges share a vertex and are not tested against each other. When i is
                // 0, the last edge is also adjacent, because it ends at point 0.
                for (int j = i + 2; j < ((i == 0) ? lines.Count - 1 : lines.Count); j++)
                {
                    MPLineSeg ls2 = lines[j] as MPLineSeg;
                    MPCoord cdCross = new MPCoord();
                    if (ls1.Intersect(ls2, ref cdCross))
                    {
                        // The shorter side of the crossing loop is cut away. Afterwards the edges
                        // are rebuilt and the scan starts again from the first edge.
                        if (j - i <= lines.Count + i - j)
                            _pntsSimplified.RemoveRange(i, j - i);
                        else
                        {
                            _pntsSimplified.RemoveRange(j, lines.Count-j);
                            _pntsSimplified.RemoveRange(0, i);
                        }
                        lines.Clear();

                        // Make another run through all the edges now we have deleted part of it
                        cdPrev = _pntsSimplified[_pntsSimplified.Count - 1];

                        for (int k = 0; k < _pntsSimplified.Count; k++)
                        {
                            MPCoord cdThis = _pntsSimplified[k];
                            lines.Add(new MPLineSeg(cdPrev, cdThis));
                            cdPrev = cdThis;
                        }
                        i = -1;
                        break;
                    }
                }
            }

            return _pntsSimplified.Count;
        }

        internal void DiscardSimplify()
        {
            if (_pntsSimplified != null)
            {
                _pntsSimplified.Clear();
                _pntsSimplified = null;
            }
        }

        internal bool KeepSimplify(Map oMap)
        {
            // Replace points with the new ones
            _pnts = _pntsSimplified;
            _pntsSimplified = null;
            if (NumberOfCoords >= 3)
                CreateEdges();

            // Find the equivalent MapPoint shape
            foreach (Shape oShp in oMap.Shapes)
            {
                if (oShp.Name != null && oShp.Name != "" && sName.Equals(oShp.Name))
                {
                    // Fewer than three points cannot form a polygon, so the map shape is deleted
                    // and true is returned.
                    if (NumberOfCoords < 3)
                    {
                        // Not possible to make a polygon shape - delete it instead
                        oShp.Delete();
                        return true;
                    }
                    Location[] loc = new Location[NumberOfCoords + 1];
                    for (int i = 0; i < NumberOfCoords; i++)
                    {
                        MPCoord cd = _pnts[i];
                        loc[i] = oMap.GetLocation(cd.Latitude, cd.Longitude, 100);
                    }

                    // Need to close the shape back to the first point
                    loc[NumberOfCoords] = loc[0];
                    oShp.Vertices = loc;
                    return false;
                }
            }
            // True also means no map shape with this name was found.
            return true;
        }

        public class Exception_EndlessLoop : ApplicationException
        {
            public Exception_EndlessLoop()
            {
            }
        }
    }
}

/*
 * A modal dialog that builds a boundary shape as the convex hull of chosen points. The constructor
 * restores the saved boundary settings from the ParameterModel into the controls, then disables
 * any choice that has no data behind it: no shapes, no selected area, or no pushpin-capable
 * datasets. On OK the choices are written back to the model, and coordinates are gathered from the
 * chosen pushpin source plus, if asked, shape vertices. A hull is built from at least three of
 * them and optionally expanded, and the result is exposed through CalculatedHull for the caller to
 * read after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Interop.MapPoint;
using MapPoint = Interop.MapPoint;

namespace PriroMex
{
    public partial class BoundaryDlg : Form
    {
        // Data Source types.
        public const int SOURCE_ALL = 0;
        /// <summary>
        /// These values are what ParameterModel.BoundarySource holds; the constructor treats any
        /// stored value other than 1, 2 or 3 as SOURCE_ALL.
        /// </summary>
        public const int SOURCE_PUSHPINSET = 1;
        public const int SOURCE_AREA = 2;
        public const int SOURCE_NONE = 3;

        #region private fields
        private ParameterModel myPM;
        private MapPoint.Map myMap;
        /// <summary>
        /// Values are cast to MPShape in AddShapesToPinList; the table's Count decides whether the
        /// shape options can be used at all.
        /// </summary>
        private Hashtable myShapes;
        /// <summary>
        /// True only when no dataset can hold pushpins; OK then skips reading the combo, which has
        /// no selection, and FetchAllPushpins adds no points.
        /// </summary>
        private bool bDontReadPushpins;
        /// <summary>
        /// Stays null after Cancel, after a hull that could not be built, or while OK has not yet
        /// succeeded.
        /// </summary>
        private MPShape myCalculatedHull;
        #endregion

        #region Properties
        internal MPShape CalculatedHull
        {
            get { return myCalculatedHull; }
        }
        #endregion

        #region Constructor and Destructor Routines
        /// <summary>
        /// Constructor.
        /// </summary>
        public BoundaryDlg(ParameterModel pm, MapPoint.Map mp, Hashtable shps)
        {
            InitializeComponent();
            // set up globals
            myCalculatedHull = null;
            myPM = pm;
            myMap = mp;
            myShapes = shps;
            // Restore settings
            textExtend.Text = Convert.ToString(myPM.BoundaryDistance);
            checkExtend.Checked = myPM.BoundaryExtend;
            labelDUnits.Enabled = checkExtend.Checked;
            textExtend.Enabled = checkExtend.Checked;
            // Radio buttons are set before the availability checks below, so those checks can move
            // a saved choice that is no longer possible back to All Pushpin Sets.
            if (myPM.BoundarySource == SOURCE_PUSHPINSET)
            {
                radioPushpinSet.Checked = true;
            }
            else if (myPM.BoundarySource == SOURCE_AREA)
            {
                radioArea.Checked = true;
            }
            else if (myPM.BoundarySource == SOURCE_NONE)
            {
                radioNone.Checked = true;
            }
            else
            {
                radioAllPins.Checked = true;
            }
            if (myShapes.Count > 0)
            {
                radioNone.Enabled = myPM.BoundaryUseShapes;
                checkIncludeShapes.Checked = myPM.BoundaryUseShapes;
                checkIncludeShapes.Enabled = true;		// OK to toggle
            }
            else
            {
                // A saved "No Pushpins" source is useless without shapes, so it falls back to all
                // pins.
                if (myPM.BoundarySource == SOURCE_NONE) radioAllPins.Checked = true;
                radioNone.Enabled = false;
                checkIncludeShapes.Checked = false;
                checkIncludeShapes.Enabled = false;		// some sort of data is needed
            }
            // A zero width or height means there is no selected area to query.
            if ((myMap.SelectedArea.Width == 0) || (myMap.SelectedArea.Height == 0))
            {
                radioArea.Enabled = false;
                if (myPM.BoundarySource == SOURCE_AREA) radioAllPins.Checked = true;
            }
            else
            {
                radioArea.Enabled = true;
            }
            // From here on the radio CheckedChanged handlers keep the combo enabled only while
            // "Pushpin Set" is checked.
            comboPushpinSets.Enabled = radioPushpinSet.Checked;
            labelDUnits.Text = myMap.Application.Units == MapPoint.GeoUnits.geoKilometers ?
                "kilometers." : "miles.";
            // Fill the combo box with datasets that can contain pushpins
            bDontReadPushpins = false;
            comboPushpinSets.Items.Clear();
            // Only multiple-symbol and pushpin datasets are listed; the saved set name is
            // reselected by name, and if several datasets share it the last one listed wins.
            foreach (DataSet ds in myMap.DataSets)
            {
                if (ds.DataMapType == MapPoint.GeoDataMapType.geoDataMapTypeMultipleSymbol ||
                    ds.DataMapType == MapPoint.GeoDataMapType.geoDataMapTypePushpin)
                {
                    comboPushpinSets.Items.Add(ds.Name);
                    if (ds.Name == pm.BoundaryPushpinSet) comboPushpinSets.SelectedIndex = comboPushpinSets.Items.Count - 1;
                }
            }
            if (comboPushpinSets.Items.Count > 0)
            {
                // If the saved set is gone, the first listed set is selected, so SelectedIndex is
                // valid whenever the combo has items.
                if (comboPushpinSets.SelectedIndex < 0) comboPushpinSets.SelectedIndex = 0;
            }
            else
            {
                // no pushpin sets so disable pushpin set options
                radioPushpinSet.Enabled = false;
                // A disabled radio may still be checked here, so OK can still see SOURCE_ALL;
                // bDontReadPushpins stops any read in that case. With shapes present, shapes
                // become the only data and are forced on.
                radioAllPins.Enabled = false;
                radioArea.Enabled = false;
                comboPushpinSets.Enabled = false;
                bDontReadPushpins = true;
                if (myShapes.Count > 0)
                {
                    checkIncludeShapes.Checked = true;
                    checkIncludeShapes.Enabled = false;
                }
            }
        }
        #endregion

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // read the extend value
            double fDistance;
            try
            {
                // Unparsable or empty text gives 0, which later skips the expansion.
                fDistance = Convert.ToDouble(textExtend.Text);
            }
            catch
            {
                fDistance = 0;
            }
            // read the extend checkbox
            bool bExtend = checkExtend.Checked;
            // read the include shapes checkbox
            bool bUseShapes = checkIncludeShapes.Checked;
            // read the pushpin set selection
            string sPushpinSet = "";
            // Safe to index only because the constructor guarantees a selection whenever pushpin
            // sets exist.
            if (!bDontReadPushpins) sPushpinSet = (string)(comboPushpinSets.Items[comboPushpinSets.SelectedIndex]);
            // read the source selection radiobutton
            int src = SOURCE_ALL;
            // If no other radio button is checked, src stays SOURCE_ALL.
            if (radioPushpinSet.Checked)
            {
                src = SOURCE_PUSHPINSET;
            }
            else if (radioArea.Checked)
            {
                src = SOURCE_AREA;
            }
            else if (radioNone.Checked)
            {
                src = SOURCE_NONE;
            }
            // Save the current settings
            myPM.BoundaryDistance = fDistance;
            myPM.BoundaryExtend = bExtend;
            myPM.BoundaryPushpinSet = sPushpinSet;
            myPM.BoundarySource = src;
            myPM.BoundaryUseShapes = bUseShapes;
            MPCoordSet myCoords = new MPCoordSet();
            // Read the pushpins
            if (!FetchAllPushpins(src, sPushpinSet, ref myCoords)) return;
            // Add the shape vertices if required
            if (bUseShapes) AddShapesToPinList(myShapes, ref myCoords);
            // check to see we have at least 3 points
            if (myCoords.Size < 3)
            {
                // For example, two pushpins and no shapes show "only 2 were found" and the dialog
                // stays open.
                MessageBox.Show(null, "At least three pushpins are required, but only " + myCoords.Size + " were found.",
                    "PriroMex: Boundary Shape", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // Create the convex hull
            myCalculatedHull = new MPShape(myPM);
            // If the hull cannot be built the dialog still closes, with CalculatedHull null.
            // Expansion is skipped at or below EPSILON_MILES, so a distance of 0 never expands.
            if (myCalculatedHull.CreateConvexHull(myCoords))
            {
                // Extend the shape if required
                if (bExtend && fDistance > MPUtility.EPSILON_MILES) myCalculatedHull.ExpandShape(fDistance, myMap.Application.Units);
                // save the settings to the preferences file
                myPM.SaveSettings();
            }
            else
            {
                myCalculatedHull = null;
            }
            GC.Collect();
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region private methods
        private bool FetchAllPushpins( int src, string sPushpinSet, ref MPCoordSet myCoords)
        {
            // Returning true with no points lets shape vertices alone supply the data.
            if (bDontReadPushpins || src == SOURCE_NONE) return true;
            // check pushpin status
            if (src == SOURCE_PUSHPINSET && sPushpinSet == "")
            {
                // Returning false tells buttonOK_Click to stop without closing.
                MessageBox.Show(null, "You must select a pushpin set, or a different pushpin source.",
                    "PriroMex: Boundary Shape", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            if (src == SOURCE_AREA)
            {
                return FetchPushpinsFromSelectedArea(ref myCoords);
            }
            // read through the datasets
            foreach (DataSet thisDS in myMap.DataSets)
            {
                if (thisDS.DataMapType == MapPoint.GeoDataMapType.geoDataMapTypeMultipleSymbol ||
                    thisDS.DataMapType == MapPoint.GeoDataMapType.geoDataMapTypePushpin)
                {
                    // SOURCE_ALL takes every pushpin dataset; otherwise every dataset whose name
                    // equals the chosen set contributes.
                    if (src == SOURCE_ALL || thisDS.Name == sPushpinSet)
                    {
                        MapPoint.Recordset rs = thisDS.QueryAllRecords();
                        rs.MoveFirst();
                        while (!rs.EOF)
                        {
                            // Unmatched records are skipped, so only records with a pushpin
                            // location are added.
                            if (rs.IsMatched)
                            {
                                MPCoord k = new MPCoord(rs.Pushpin.Location);
                                myCoords.Add(k);
                            }
                            rs.MoveNext();
                        }
                        rs = null;
                    }
                }
            }
            return true;
        }

        private bool FetchPushpinsFromSelectedArea(ref MPCoordSet myCoords)
        {
            SelectedArea theSA = myMap.SelectedArea;
            // The selected area's Location is treated as its centre and converted to screen
            // pixels.
            int cx = myMap.LocationToX(theSA.Location);
            int cy = myMap.LocationToY(theSA.Location);
            // Integer halving, so an odd width of 101 gives 50 and a polygon 100 pixels wide.
            int w2 = theSA.Width / 2;
            int h2 = theSA.Height / 2;
            // The query polygon uses the corners and edge midpoints of the selected area.
            Location[] qPolygon = new Location[8];
            // The eight points run around the rectangle in order from top-left through top, right,
            // bottom and left edges, forming a closed ring for QueryPolygon.
            qPolygon[0] = myMap.XYToLocation(cx - w2, cy - h2);
            qPolygon[1] = myMap.XYToLocation(cx, cy - h2);
            qPolygon[2] = myMap.XYToLocation(cx + w2, cy - h2);
            qPolygon[3] = myMap.XYToLocation(cx + w2, cy);
            qPolygon[4] = myMap.XYToLocation(cx + w2, cy + h2);
            qPolygon[5] = myMap.XYToLocation(cx, cy + h2);
            qPolygon[6] = myMap.XYToLocation(cx - w2, cy + h2);
            qPolygon[7] = myMap.XYToLocation(cx - w2, cy);
            // read through the datasets
            foreach (DataSet thisDS in myMap.DataSets)
            {
                if (thisDS.DataMapType == MapPoint.GeoDataMapType.geoDataMapTypeMultipleSymbol ||
                    thisDS.DataMapType == MapPoint.GeoDataMapType.geoDataMapTypePushpin)
                {
                    // Each pushpin dataset is queried separately and only records inside the
                    // polygon are returned.
                    Recordset rs = thisDS.QueryPolygon(qPolygon);
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        if (rs.IsMatched)
                        {
                            MPCoord k = new MPCoord(rs.Pushpin.Location);
                            myCoords.Add(k);
                        }
                        rs.MoveNext();
                    }
                    rs = null;
                }
            }
            qPolygon = null;
            theSA = null;
            // Always succeeds, even if no pushpins were found; the point count is checked by the
            // caller.
            return true;
        }

        private void AddShapesToPinList(Hashtable myShapes, ref MPCoordSet myCoords)
        {
            ICollection itemsSrc = myShapes.Values;
            foreach (MPShape myShape in itemsSrc)
            {
                // Each shape's vertices are converted with the map and appended to the same
                // coordinate set as the pushpins.
                List<MPCoord> theseVertices = myShape.DigitizePointsOnly(myMap);
                foreach (MPCoord onePoint in theseVertices)
                {
                    myCoords.Add(onePoint);
                }
            }
        }
        #endregion

        private void checkExtend_CheckedChanged(object sender, EventArgs e)
        {
            // The distance box and its units label are usable only while extension is on.
            labelDUnits.Enabled = checkExtend.Checked;
            textExtend.Enabled = checkExtend.Checked;
        }

        private void checkIncludeShapes_CheckedChanged(object sender, EventArgs e)
        {
            // Turning shapes off while "No Pushpins" is chosen would leave no data, so the choice
            // moves to all pushpin sets; "No Pushpins" is enabled only while shapes are included.
            if (!checkIncludeShapes.Checked && radioNone.Checked) radioAllPins.Checked = true;
            radioNone.Enabled = checkIncludeShapes.Checked;
        }

        private void radioAllPins_CheckedChanged(object sender, EventArgs e)
        {
            comboPushpinSets.Enabled = false;
        }

        private void radioPushpinSet_CheckedChanged(object sender, EventArgs e)
        {
            comboPushpinSets.Enabled = true;
        }

        private void radioArea_CheckedChanged(object sender, EventArgs e)
        {
            comboPushpinSets.Enabled = false;
        }

        private void radioNone_CheckedChanged(object sender, EventArgs e)
        {
            comboPushpinSets.Enabled = false;
            // With no pushpins, shapes are the only source, so including them is forced on.
            if (radioNone.Checked) checkIncludeShapes.Checked = true;
        }

        /// <summary>
        /// Nothing depends on the selection changing; the chosen set is read when OK is clicked.
        /// </summary>
        private void comboPushpinSets_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
   }
}

/*
 * Holds the program's user-adjustable parameters: shape styling, new-shape and selection styling,
 * file and export defaults, boundary, simplification, z-order and the coordinate system. Most
 * setters keep their values in range as they are set. The constructor loads each settings-backed
 * field from Properties.Settings.Default, and SaveSettings writes the same set back, so a field
 * added to one must be added to the other. Only real changes to the current shape styling raise
 * the dirty flag, which callers read through ShapeParametersAreDirty and clear with
 * ResetDirtyFlags. The coordinate-system fields are not persisted; CreateProjection turns them
 * into a projection object and CoordSystemLabel turns them into display text.
 */
using System;

namespace PriroMex
{
    // Store parameter data and do bounds checking

    public class ParameterModel
    {
        // Kinds of coordinate system that can be used
        internal enum CoordSysTypeEnum
        {
            /// <summary>
            /// SetCoordSysLabel and CreateProjection each branch on these four values; a member
            /// matching no branch gets the internal-error label in the former and a null result
            /// from the latter.
            /// </summary>
            GeographicWGS84,
            UTM,
            Predefined,
            PRJ
        }

        // Fields shapes (default settings)
        private bool _bFillTransparent;
        private bool _bLineTransparent;
        /// <summary>
        /// Colours are stored as indexes in MPColor's range, not as colour values; the matching
        /// ...OLE properties convert them through MPColor when read.
        /// </summary>
        private int _iFillColor;
        private int _iLineColor;
        private int _iLineThickness;

        // Fields for new shapes (settings for new shape constructions)
        private bool _bNewFillTransparent;
        /// <summary>
        /// New-shape styling mirrors the current-shape fields and uses the same ranges, but its
        /// setters never touch the dirty flag.
        /// </summary>
        private bool _bNewLineTransparent;
        private int _iNewFillColor;
        private int _iNewLineColor;
        private int _iNewLineThickness;

        /// <summary>
        /// Set by the five current-shape setters when a value actually changes, and cleared only by
        /// ResetDirtyFlags; the constructor starts it false.
        /// </summary>
        private bool _bDirtyShapes;

        // Default directories and settings
        private string _sDefaultDirectory;
        /// <summary>
        /// Both are stored as plain ints; the export one is exposed as an ExportType by casting,
        /// and neither is range-checked.
        /// </summary>
        private int _nImportExtensionIdx;
        private int _nExportExtensionIdx;

        // Circle/Rectangle construction
        private int _iCirclePercentErrorIndex;
        /// <summary>
        /// Index into NumCircleErrorSettings, so both circle-error getters need it within 0..11;
        /// the constructor and SaveSettings copy it without checking.
        /// </summary>
        private int _iNumRectPoints;

        // Export
        private string _sDefaultExportFile;
        private bool _bExportPushpins;
        private bool _bExportAllShapes;
        /// <summary>
        /// The ExportAlpha setter keeps this within 0.0..1.0; the value read from settings in the
        /// constructor is assigned directly.
        /// </summary>
        private double _lfExportAlpha;
        private bool _bExportHTMLFragment;
        private bool _bExportCloseAllShapes;
        private string _sGoogleAPI_ID;

        // Coordinate system stuff
        private CoordSysTypeEnum _eCoordSysType;        // what type of system is this?
        /// <summary>
        /// The UTM setter holds the zone to 1..60; zone 30 and north are only the starting values
        /// set by the constructor.
        /// </summary>
        private int _nUTMZone;                          // UTM defaults
        private bool _bUTMNorth;
        private OGRWrapper.DatumEnum _eUTMDatum;
        private OGRWrapper.CoordSystemEnum _eCoordSys;  // Predefined coordinate system
        /// <summary>
        /// Cached projection for PRJ mode, created by SetPRJFile or lazily by CreateProjection; a
        /// non-null object is not necessarily usable, which is why PRJValid also checks
        /// Initialized.
        /// </summary>
        private OGRWrapper.Projection _pProj;           // PRJ projection
        private string _sPRJFile;

        /// <summary>
        /// Rebuilt by SetCoordSysLabel from the fields above, so it is only current right after
        /// that call; CoordSystemLabel calls it on every read.
        /// </summary>
        private string _sCoordSysLabel;

        // Boundary Polygon stuff
        private double _lfBoundaryDistance;
        private string _sBoundaryPushpinSet;
        private int _nBoundarySource;
        private bool _bBoundaryUseShapes;
        private bool _bBoundaryExtend;

        // Simplification stuff
        private double _lfSimplifyTolerance;

        // Selected shape options
        private bool _bChangeSelFill;
        private bool _bChangeSelLine;
        private bool _bChangeSelThick;

        // Selection options
        private bool _bChangeColorDeselect;
        private bool _bChangeFillTransparent;
        private bool _bChangeLineTransparent;
        /// <summary>
        /// Styling applied to selected shapes; colours and thickness use the same ranges as the
        /// current-shape fields, but changes here never mark shapes dirty.
        /// </summary>
        private int _iChangeFillColor;
        private int _iChangeLineColor;
        private int _iChangeLineThickness;

        // Z-Order
        private bool _bSetZOrder;
        /// <summary>
        /// Index held to 0..5 by ZOrderIDX; ChangeZOrder is the separate on/off switch.
        /// </summary>
        private int _nZOrder;

        /// <summary>
        /// Reads each persisted setting in the same groups SaveSettings writes, then sets the
        /// coordinate-system fields to fixed defaults and builds their label. Values from settings
        /// go straight into the fields, so the range checks in the property setters do not apply to
        /// them.
        /// </summary>
        public ParameterModel()
        {
            // Shape-filling options
            _bFillTransparent = Properties.Settings.Default.FillClear;
            _bLineTransparent = Properties.Settings.Default.LineClear;
            _iFillColor = Properties.Settings.Default.FillColor;
            _iLineColor = Properties.Settings.Default.LineColor;
            _iLineThickness = Properties.Settings.Default.LineThickness;

            // New-shape construncion options
            _bNewFillTransparent = Properties.Settings.Default.NewFillClear;
            _bNewLineTransparent = Properties.Settings.Default.NewLineClear;
            _iNewFillColor = Properties.Settings.Default.NewFillColor;
            _iNewLineColor = Properties.Settings.Default.NewLineColor;
            _iNewLineThickness = Properties.Settings.Default.NewLineThickness;

            // Dirty shape flag
            _bDirtyShapes = false;

            // File-open/save defaults
            _sDefaultDirectory = Properties.Settings.Default.DefaultDir;
            // An empty or missing saved directory falls back to the user's Personal special
            // folder, so file dialogs get a starting path.
            if (_sDefaultDirectory == null || _sDefaultDirectory.Length == 0)
            {
                _sDefaultDirectory
                    = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            _nImportExtensionIdx = Properties.Settings.Default.DefaultImportExtIdx;
            _nExportExtensionIdx = Properties.Settings.Default.DefaultExportExtIdx;

            // circle approximation error
            _iCirclePercentErrorIndex = Properties.Settings.Default.CircleErrorIndex;

            // station points per rectangle side
            _iNumRectPoints = Properties.Settings.Default.RectPoints;

            // Export settings
            _bExportPushpins = Properties.Settings.Default.ExportPushpins;
            _bExportAllShapes = Properties.Settings.Default.ExportAllShapes;
            _lfExportAlpha = Properties.Settings.Default.ExportAlpha;
            _sDefaultExportFile = Properties.Settings.Default.DefaultExportFile;
            // A null saved string becomes empty here, as the API ID and the boundary pushpin set
            // do below, so readers can use Length without a null test; the property setters
            // themselves store null as given.
            if (_sDefaultExportFile == null)
            {
                _sDefaultExportFile = "";
            }
            _bExportHTMLFragment = Properties.Settings.Default.ExportHTMLFragment;
            _bExportCloseAllShapes = Properties.Settings.Default.ExportCloseAllShapes;
            _sGoogleAPI_ID = Properties.Settings.Default.GoogleAPI_ID;
            if (_sGoogleAPI_ID == null)
            {
                _sGoogleAPI_ID = "";
            }


            // Boundary
            _bBoundaryExtend = Properties.Settings.Default.BDYExtend;
            _bBoundaryUseShapes = Properties.Settings.Default.BDYUseShapes;
            _lfBoundaryDistance = Properties.Settings.Default.BDYDistance;
            _nBoundarySource = Properties.Settings.Default.BDYSource;
            _sBoundaryPushpinSet = Properties.Settings.Default.BDYPushpinSet;
            if (_sBoundaryPushpinSet == null)
            {
                _sBoundaryPushpinSet = "";
            }

            // Simplification
            _lfSimplifyTolerance = Properties.Settings.Default.SimplifyTolerance;

            // Selection settings
            _bChangeColorDeselect = Properties.Settings.Default.ChangeColorDeselect;
            _bChangeFillTransparent = Properties.Settings.Default.ChangeFillClear;
            _bChangeLineTransparent = Properties.Settings.Default.ChangeLineClear;
            _iChangeFillColor = Properties.Settings.Default.ChangeFillColor;
            _iChangeLineColor = Properties.Settings.Default.ChangeLineColor;
            _iChangeLineThickness = Properties.Settings.Default.ChangeLineThickness;
            _bChangeSelThick = Properties.Settings.Default.ChangeSelThick;
            _bChangeSelFill = Properties.Settings.Default.ChangeSelFill;
            _bChangeSelLine = Properties.Settings.Default.ChangeSelLine;

            // Z-Order
            _bSetZOrder = Properties.Settings.Default.DefaultSetZOrder;
            _nZOrder = Properties.Settings.Default.DefaultZOrder;

            // Coordinate system parameters:
            _eCoordSysType = CoordSysTypeEnum.GeographicWGS84;
            // Every new instance starts at geographic WGS84, with UTM zone 30 north on WGS84 and
            // no PRJ file ready for the other modes.
            _nUTMZone = 30;
            _bUTMNorth = true;
            _eUTMDatum = OGRWrapper.DatumEnum.WGS84;
            _eCoordSys = OGRWrapper.CoordSystemEnum.GeographicWGS84;
            _pProj = null;
            _sPRJFile = "";
            // Must come after the coordinate fields above, because the label is built from them.
            SetCoordSysLabel();
        }

        /// <summary>
        /// Callers use this after acting on changed shape styling; it clears the shape flag, the
        /// only dirty flag this class keeps.
        /// </summary>
        public void ResetDirtyFlags()
        {
            _bDirtyShapes = false;
        }

        /// <summary>
        /// Copies each settings-backed field back in the same groups the constructor reads, then
        /// persists everything with a single Save at the end; the assignments before that only
        /// change the in-memory settings object. Coordinate-system fields and the dirty flag are
        /// not written.
        /// </summary>
        public void SaveSettings()
        {
            // Shape-filling options
            Properties.Settings.Default.FillClear = _bFillTransparent;
            Properties.Settings.Default.LineClear = _bLineTransparent;
            Properties.Settings.Default.FillColor = _iFillColor;
            Properties.Settings.Default.LineColor = _iLineColor;
            Properties.Settings.Default.LineThickness = _iLineThickness;

            // New-shape construncion options
            Properties.Settings.Default.NewFillClear = _bNewFillTransparent;
            Properties.Settings.Default.NewLineClear = _bNewLineTransparent;
            Properties.Settings.Default.NewFillColor = _iNewFillColor;
            Properties.Settings.Default.NewLineColor = _iNewLineColor;
            Properties.Settings.Default.NewLineThickness = _iNewLineThickness;

            // File-open/save defaults
            Properties.Settings.Default.DefaultDir = _sDefaultDirectory;
            Properties.Settings.Default.DefaultImportExtIdx = _nImportExtensionIdx;
            Properties.Settings.Default.DefaultExportExtIdx = _nExportExtensionIdx;

            // circle approximation error
            Properties.Settings.Default.CircleErrorIndex = _iCirclePercentErrorIndex;

            // station points per rectangle side
            Properties.Settings.Default.RectPoints = _iNumRectPoints;

            // Export settings
            Properties.Settings.Default.ExportPushpins = _bExportPushpins;
            Properties.Settings.Default.ExportAllShapes = _bExportAllShapes;
            Properties.Settings.Default.DefaultExportFile = _sDefaultExportFile;
            Properties.Settings.Default.ExportAlpha = _lfExportAlpha;
            Properties.Settings.Default.ExportCloseAllShapes = _bExportCloseAllShapes;
            Properties.Settings.Default.GoogleAPI_ID = _sGoogleAPI_ID;
            Properties.Settings.Default.ExportHTMLFragment = _bExportHTMLFragment;

            // Boundary settings
            Properties.Settings.Default.BDYDistance = _lfBoundaryDistance;
            Properties.Settings.Default.BDYUseShapes = _bBoundaryUseShapes;
            Properties.Settings.Default.BDYExtend = _bBoundaryExtend;
            Properties.Settings.Default.BDYPushpinSet = _sBoundaryPushpinSet;
            Properties.Settings.Default.BDYSource = _nBoundarySource;

            // simplification
            Properties.Settings.Default.SimplifyTolerance = _lfSimplifyTolerance;

            // Selection settings
            Properties.Settings.Default.ChangeColorDeselect = _bChangeColorDeselect;
            Properties.Settings.Default.ChangeFillClear = _bChangeFillTransparent;
            Properties.Settings.Default.ChangeLineClear = _bChangeLineTransparent;
            Properties.Settings.Default.ChangeFillColor = _iChangeFillColor;
            Properties.Settings.Default.ChangeLineColor = _iChangeLineColor;
            Properties.Settings.Default.ChangeLineThickness = _iChangeLineThickness;
            Properties.Settings.Default.ChangeSelThick = _bChangeSelThick;
            Properties.Settings.Default.ChangeSelFill = _bChangeSelFill;
            Properties.Settings.Default.ChangeSelLine = _bChangeSelLine;

            // Z-Order
            Properties.Settings.Default.DefaultSetZOrder = _bSetZOrder;
            Properties.Settings.Default.DefaultZOrder = _nZOrder;

            // save
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Read-only view of the flag: true from the first real change to current shape styling
        /// until ResetDirtyFlags.
        /// </summary>
        public bool ShapeParametersAreDirty
        {
            get
            {
                return _bDirtyShapes;
            }
        }

        public bool TransparentFill
        {
            get
            {
                return _bFillTransparent;
            }
            set
            {
                // XOR is true only when the old and new values differ, and |= never clears the
                // flag; for example, false then true sets it, but true then true leaves it as it
                // was.
                _bDirtyShapes |= ( _bFillTransparent ^ value );
                _bFillTransparent = value;
            }
        }
        public int FillColor
        {
            get
            {
                return _iFillColor;
            }
            set
            {
                // Colour indexes outside MPColor.MIN_IDX..MAX_IDX are silently ignored and the old
                // value is kept; the same range applies to every colour setter here.
                if (value >= MPColor.MIN_IDX && value <= MPColor.MAX_IDX)
                {
                    // Same change test as the XOR in the bool setters, done here with != on the
                    // index.
                    _bDirtyShapes |= ( _iFillColor != value );
                    _iFillColor = value;
                }
            }
        }
        /// <summary>
        /// Read-only conversion of the stored index through MPColor.IndexToOLEColor; there is no
        /// setter, so colours are changed by index only.
        /// </summary>
        public int FillColorOLE
        {
            get
            {
                return MPColor.IndexToOLEColor(_iFillColor);
            }
        }
        public bool TransparentLine
        {
            get
            {
                return _bLineTransparent;
            }
            set
            {
                _bDirtyShapes |= ( _bLineTransparent ^ value );
                _bLineTransparent = value;
            }
        }
        public int LineColor
        {
            get
            {
                return _iLineColor;
            }
            set
            {
                if (value >= MPColor.MIN_IDX && value <= MPColor.MAX_IDX)
                {
                    _bDirtyShapes |= ( _iLineColor != value );
                    _iLineColor = value;
                }
            }
        }
        public int LineColorOLE
        {
            get
            {
                return MPColor.IndexToOLEColor(_iLineColor);
            }
        }
        public int LineThickness
        {
            get
            {
                return _iLineThickness;
            }
            set
            {
                // Thickness outside 0..20 is ignored in the same way as a bad colour, so 25 leaves
                // both the old thickness and the dirty flag unchanged.
                if (value >= 0 && value <= 20)
                {
                    _bDirtyShapes |= ( _iLineThickness != value );
                    _iLineThickness = value;
                }
            }
        }
        /// <summary>
        /// These setters accept any bool and never set the dirty flag, unlike TransparentFill.
        /// </summary>
        public bool NewTransparentFill
        {
            get
            {
                return _bNewFillTransparent;
            }
            set
            {
                _bNewFillTransparent = value;
            }
        }
        public int NewFillColor
        {
            get
            {
                return _iNewFillColor;
            }
            set
            {
                if (value >= MPColor.MIN_IDX && value <= MPColor.MAX_IDX)
                {
                    _iNewFillColor = value;
                }
            }
        }
        public int NewFillColorOLE
        {
            get
            {
                return MPColor.IndexToOLEColor(_iNewFillColor);
            }
        }
        public bool NewTransparentLine
        {
            get
            {
                return _bNewLineTransparent;
            }
            set
            {
                _bNewLineTransparent = value;
            }
        }
        public int NewLineColor
        {
            get
            {
                return _iNewLineColor;
            }
            set
            {
                if (value >= MPColor.MIN_IDX && value <= MPColor.MAX_IDX)
                {
                    _iNewLineColor = value;
                }
            }
        }
        public int NewLineColorOLE
        {
            get
            {
                return MPColor.IndexToOLEColor(_iNewLineColor);
            }
        }
        /// <summary>
        /// Same 0..20 rule as LineThickness; out-of-range values are dropped without notice.
        /// </summary>
        public int NewLineThickness
        {
            get
            {
                return _iNewLineThickness;
            }
            set
            {
                if (value >= 0 && value <= 20)
                {
                    _iNewLineThickness = value;
                }
            }
        }


        // Selection parameters
        internal bool ChangeColorDeselect
        {
            get
            {
                return _bChangeColorDeselect;
            }
            set
            {
                _bChangeColorDeselect = value;
            }
        }
        public bool ChangeTransparentFill
        {
            get
            {
                return _bChangeFillTransparent;
            }
            set
            {
                _bChangeFillTransparent = value;
            }
        }
        public int ChangeFillColor
        {
            get
            {
                return _iChangeFillColor;
            }
            set
            {
                if (value >= MPColor.MIN_IDX && value <= MPColor.MAX_IDX)
                {
                    _iChangeFillColor = value;
                }
            }
        }
        public int ChangeFillColorOLE
        {
            get
            {
                return MPColor.IndexToOLEColor(_iChangeFillColor);
            }
        }

        public bool ChangeTransparentLine
        {
            get
            {
                return _bChangeLineTransparent;
            }
            set
            {
                _bChangeLineTransparent = value;
            }
        }
        internal int ChangeLineColor
        {
            get
            {
                return _iChangeLineColor;
            }
            set
            {
                if (value >= MPColor.MIN_IDX && value <= MPColor.MAX_IDX)
                {
                    _iChangeLineColor = value;
                }
            }
        }
        internal int ChangeLineColorOLE
        {
            get
            {
                return MPColor.IndexToOLEColor(_iChangeLineColor);
            }
        }
        internal int ChangeLineThickness
        {
            get
            {
                return _iChangeLineThickness;
            }
            set
            {
                if (value >= 0 && value <= 20)
                {
                    _iChangeLineThickness = value;
                }
            }
        }
        internal bool ChangeSelectedLine
        {
            get
            {
                return _bChangeSelLine;
            }
            set
            {
                _bChangeSelLine = value;
            }
        }
        internal bool ChangeSelectedFill
        {
            get
            {
                return _bChangeSelFill;
            }
            set
            {
                _bChangeSelFill = value;
            }
        }
        internal bool ChangeSelectedThickness
        {
            get
            {
                return _bChangeSelThick;
            }
            set
            {
                _bChangeSelThick = value;
            }
        }

        /// <summary>
        /// Only a switch; the z-order value itself lives in ZOrderIDX.
        /// </summary>
        internal bool ChangeZOrder
        {
            get
            {
                return _bSetZOrder;
            }
            set
            {
                _bSetZOrder = value;
            }
        }

        internal int ZOrderIDX
        {
            get
            {
                return _nZOrder;
            }
            set
            {
                // Values outside 0..5 are ignored and the previous index is kept; unlike the
                // rectangle point count, nothing is clamped here.
                if (value >= 0 && value <= 5)
                {
                    _nZOrder = value;
                }
            }
        }


        // File open-save defaults
        public string DefaultDirectory
        {
            get
            {
                return _sDefaultDirectory;
            }
            // No fallback is applied here: an empty value is stored and saved as is, and is only
            // replaced by the Personal folder when the next instance is constructed.
            set
            {
                _sDefaultDirectory = value;
            }
        }
        internal int ImportExtensionIndex
        {
            get
            {
                return _nImportExtensionIdx;
            }
            set
            {
                _nImportExtensionIdx = value;
            }
        }
        /// <summary>
        /// The stored int is cast to and from ExportType with no range check, so an out-of-range
        /// saved value comes back as an undefined ExportType rather than failing.
        /// </summary>
        internal ExportType ExportExtensionIndex
        {
            get
            {
                return (ExportType)_nExportExtensionIdx;
            }
            set
            {
                _nExportExtensionIdx = (int)value;
            }
        }

        // For display
        private static readonly string[] NumCircleErrorSettings = { "5.0", "2.0", "1.0", "0.5", "0.2",
                                                             "0.1","0.05","0.02","0.01","0.005","0.002","0.001"};
        /// <summary>
        /// Returns the label at the stored index; index 0 is "5.0", the coarsest, and index 11 is
        /// "0.001", the finest.
        /// </summary>
        public string MaxCirclePercentErrorLabel
        {
            get
            {
                return NumCircleErrorSettings[_iCirclePercentErrorIndex];
            }
            set
            {
                // search for a matching item
                // since we can't find the index from the combo box methods
                for( int idx = 0; idx < NumCircleErrorSettings.Length; idx++ )
                {
                    // Needs an exact string match, so "0.50" or "5" matches nothing and the index
                    // is left as it was.
                    if( value == NumCircleErrorSettings[idx] )
                    {
                        _iCirclePercentErrorIndex = idx;
                        break;
                    }
                }
            }
        }

        // actual
        public double MaxCirclePercentError
        {
            get
            {
                // Converts the label text, so index 3 gives 0.5; the labels are written with a
                // dot whatever the culture.
                return Convert.ToDouble( NumCircleErrorSettings[_iCirclePercentErrorIndex], System.Globalization.CultureInfo.InvariantCulture );
            }
        }

        // station points per rectangle side parameter
        public int NumberOfPointsPerRectangleSide
        {
            get
            {
                return _iNumRectPoints;
            }
            set
            {
                // Out-of-range counts are clamped rather than ignored: 1 becomes 2 and 45 becomes
                // 30.
                if( value < 2 )
                {
                    _iNumRectPoints = 2;
                }
                else if( value > 30 )
                {
                    _iNumRectPoints = 30;
                }
                else
                {
                    _iNumRectPoints = value;
                }
            }
        }

        // Export settings
        public bool ExportPushpins
        {
            get
            {
                return _bExportPushpins;
            }
            set
            {
                _bExportPushpins = value;
            }
        }
        public bool ExportAllShapes
        {
            get
            {
                return _bExportAllShapes;
            }
            set
            {
                _bExportAllShapes = value;
            }
        }
        public bool ExportCloseAllShapes
        {
            get
            {
                return _bExportCloseAllShapes;
            }
            set
            {
                _bExportCloseAllShapes = value;
            }
        }
        public double ExportAlpha
        {
            get
            {
                return _lfExportAlpha;
            }
            set
            {
                // Clamped to 0.0..1.0, so 1.5 is stored as 1.0 and -0.2 as 0.0. A NaN fails both
                // tests and is stored unchanged.
                if (value > 1.0)
                {
                    _lfExportAlpha = 1.0;
                }
                else if (value < 0.0)
                {
                    _lfExportAlpha = 0.0;
                }
                else
                {
                    _lfExportAlpha = value;
                }
            }
        }
        public string DefaultExportFile
        {
            get
            {
                return _sDefaultExportFile;
            }
            set
            {
                _sDefaultExportFile = value;
            }
        }
        public bool ExportHTMLFragment
        {
            get
            {
                return _bExportHTMLFragment;
            }
            set
            {
                _bExportHTMLFragment = value;
            }
        }
        public string GoogleAPI_ID
        {
            get
            {
                return _sGoogleAPI_ID;
            }
            set
            {
                _sGoogleAPI_ID = value;
            }
        }

        // Boundary
        public bool BoundaryExtend
        {
            get
            {
                return _bBoundaryExtend;
            }
            set
            {
                _bBoundaryExtend = value;
            }
        }
        public bool BoundaryUseShapes
        {
            get
            {
                return _bBoundaryUseShapes;
            }
            set
            {
                _bBoundaryUseShapes = value;
            }
        }
        public double BoundaryDistance
        {
            get
            {
                return _lfBoundaryDistance;
            }
            set
            {
                // The boundary and simplification values are stored without any checks; any limits
                // are left to the code that uses them.
                _lfBoundaryDistance = value;
            }
        }
        public string BoundaryPushpinSet
        {
            get
            {
                return _sBoundaryPushpinSet;
            }
            set
            {
                _sBoundaryPushpinSet = value;
            }
        }
        public int BoundarySource
        {
            get
            {
                return _nBoundarySource;
            }
            set
            {
                _nBoundarySource = value;
            }
        }

        // Simplification
        public double SimplifyTolerance
        {
            get
            {
                return _lfSimplifyTolerance;
            }
            set
            {
                _lfSimplifyTolerance = value;
            }
        }

        /// <summary>
        /// Trims the name, then shortens anything over 43 characters to its first 20 and last 20
        /// with "..." between, which is exactly 43. For example, a 60-character path keeps
        /// characters 0-19 and 40-59. Shorter names come back trimmed but otherwise whole.
        /// </summary>
        internal static string AbbreviateFilename( string sFile )
        {
            string sOut = sFile.Trim();
            if (sOut.Length > 43)
            {
                return sOut.Substring(0, 20) + "..." + sOut.Substring(sOut.Length - 20);
            }
            return sOut;
        }

        // Coordinate System stuff
        private void SetCoordSysLabel()
        {
            // Builds the text only from the group of fields the current type selects; the other
            // groups keep their values, so switching back to a type restores its earlier label.
            if (_eCoordSysType == CoordSysTypeEnum.GeographicWGS84)
            {
                _sCoordSysLabel = "Geographic Coordinates using the WGS84 Datum";
            }
            else if( _eCoordSysType == CoordSysTypeEnum.Predefined )
            {
                _sCoordSysLabel = OGRWrapper.OGRStringTables.GetCoordSystemText(_eCoordSys);
            }
            else if (_eCoordSysType == CoordSysTypeEnum.UTM)
            {
                // For zone 30 north on WGS84 this gives "UTM Zone 30 North, Datum: " followed by
                // the datum text from OGRStringTables.
                _sCoordSysLabel = "UTM Zone " + _nUTMZone.ToString()
                                + ( _bUTMNorth ? " North" : " South" )
                                + ", Datum: "
                                + OGRWrapper.OGRStringTables.GetDatumText( _eUTMDatum );
            }
            else if( _eCoordSysType == CoordSysTypeEnum.PRJ )
            {
                // A PRJ label needs both a projection object and a path; after a failed SetPRJFile
                // both are cleared, so this branch shows the not-set text.
                if( _pProj != null && _sPRJFile.Length > 0 )
                {
                    _sCoordSysLabel = "PRJ File: " + AbbreviateFilename(_sPRJFile);
                }
                else
                {
                    _sCoordSysLabel = "(projection not yet set)";
                }
            }
            else
            {
                _sCoordSysLabel = "Internal Error: Unknown Coordinate System";
            }
        }

        /// <summary>
        /// Setting the type does not rebuild the label or the projection; CoordSystemLabel and
        /// CreateProjection read it only when they are called.
        /// </summary>
        internal CoordSysTypeEnum CoordSystemTypeToUse
        {
            get
            {
                return _eCoordSysType;
            }
            set
            {
                _eCoordSysType = value;
            }
        }

        /// <summary>
        /// Used only when the type is Predefined, for both the label text and the Projection
        /// constructor in CreateProjection.
        /// </summary>
        internal OGRWrapper.CoordSystemEnum PredefinedCoordSystem
        {
            get
            {
                return _eCoordSys;
            }
            set
            {
                _eCoordSys = value;
            }
        }
        internal int UTMZone
        {
            get
            {
                return _nUTMZone;
            }
            set
            {
                // Zones outside 1..60 are ignored and the previous zone is kept.
                if( value >= 1 && value <= 60 )
                {
                    _nUTMZone = value;
                }
            }
        }
        /// <summary>
        /// true means north, matching the " North" suffix in the label and the hemisphere argument
        /// passed to Projection.
        /// </summary>
        internal bool UTMHemisphere
        {
            get
            {
                return _bUTMNorth;
            }
            set
            {
                _bUTMNorth = value;
            }
        }
        /// <summary>
        /// Used only in UTM mode, both for the label and for the Projection built by
        /// CreateProjection.
        /// </summary>
        internal OGRWrapper.DatumEnum UTMDatum
        {
            get
            {
                return _eUTMDatum;
            }
            set
            {
                _eUTMDatum = value;
            }
        }
        /// <summary>
        /// Rebuilds on every read, so the label follows any setter changes made since the last
        /// read.
        /// </summary>
        internal string CoordSystemLabel
        {
            get
            {
                SetCoordSysLabel();
                return _sCoordSysLabel;
            }
        }
        internal string PRJFile
        {
            get
            {
                return _sPRJFile;
            }
        }
        /// <summary>
        /// Tests only the cached object; it does not try the lazy reload that CreateProjection
        /// performs.
        /// </summary>
        internal bool PRJValid
        {
            get
            {
                return ( _pProj != null && _pProj.Initialized );
            }
        }

        /// <summary>
        /// Switches to PRJ mode before loading, so the type stays PRJ even when the load fails. On
        /// failure the projection and path are cleared and false is returned; on success the new
        /// object replaces any earlier one.
        /// </summary>
        internal bool SetPRJFile( string sFile )
        {
            try
            {
                _eCoordSysType = CoordSysTypeEnum.PRJ;
                _pProj = new OGRWrapper.Projection();
                _pProj.CreateProjectionFromESRI(sFile);
                _sPRJFile = sFile;  // careful: need to be after the CreateProjectionFromESRI
                return true;
            }
            catch( Exception )
            {
                _pProj = null;
                _sPRJFile = "";
                return false;
            }
        }

        /// <summary>
        /// Returns a projection for the current type, or null, and never throws: any exception is
        /// swallowed, and an object that is not Initialized is also turned into null. Geographic,
        /// predefined and UTM modes build a fresh object on each call, while PRJ mode hands back
        /// the cached _pProj itself, so callers share that one instance.
        /// </summary>
        internal OGRWrapper.Projection CreateProjection()
        {
            OGRWrapper.Projection pOut = null;
            try
            {
                if (_eCoordSysType == CoordSysTypeEnum.GeographicWGS84)
                {
                    pOut = new OGRWrapper.Projection(OGRWrapper.CoordSystemEnum.GeographicWGS84);
                }
                else if (_eCoordSysType == CoordSysTypeEnum.Predefined)
                {
                    pOut = new OGRWrapper.Projection(_eCoordSys);
                }
                else if( _eCoordSysType == CoordSysTypeEnum.UTM )
                {
                    pOut = new OGRWrapper.Projection( _nUTMZone, _bUTMNorth, _eUTMDatum );
                }
                else if( _eCoordSysType == CoordSysTypeEnum.PRJ )
                {
                    // Reloads from the saved path when no usable cached object exists. The new
                    // object is stored before loading, so if loading throws it stays cached in an
                    // uninitialized state and the next call tries again.
                    if( _pProj == null || !_pProj.Initialized )
                    {
                        _pProj = new OGRWrapper.Projection();
                        _pProj.CreateProjectionFromESRI( _sPRJFile );
                    }
                    pOut = _pProj;
                }
            }
            catch( Exception )
            {
            }

            // clean up
            if( pOut == null || !pOut.Initialized )
            {
                // Clears only the returned value; in PRJ mode _pProj keeps its object for the next
                // attempt.
                pOut = null;
            }

            return pOut;
        }
    }
}

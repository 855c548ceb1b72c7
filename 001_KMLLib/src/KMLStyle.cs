using System;
using System.Drawing;
using KMLLib;

namespace KMLLib
{
    #region Icon
    /// <summary>
    /// KML "IconStyle"
    /// </summary>
    public class IconStyle
    {
        /// <summary>
        /// Each value has its own set flag so that Merge copies only values set explicitly; unset
        /// fields keep their defaults.
        /// </summary>
        Color _color;
        ColorModeEnum _colMode;

        double _scale;
        double _heading;
        string _icon;
        double _x, _y;
        HotSpotUnitsEnum _xUnits, _yUnits;

        bool bColorSet, bColModeSet, bScaleSet, bHeadingSet, bIconSet, bHotSpotSet;

        /// <summary>
        /// Constructor
        /// </summary>
        public IconStyle()
        {
            bColorSet = bColModeSet = bScaleSet = bHeadingSet = bIconSet = bHotSpotSet = false;
        }
        #region Internal functions

        /// <summary>
        /// Merge another IconStyle with this one. Only defined features are copied over rather than taking
        /// a complete copy.
        /// </summary>
        /// <param name="st">New IconStyle element to merge into this existing one.</param>
        internal void Merge(IconStyle st)
        {
            if (st.ColModeSet)
                ColMode = st.ColMode;

            if (st.ColorSet)
                ColorIcon = st.ColorIcon;

            if (st.ScaleSet)
                Scale = st.Scale;

            if (st.HeadingSet)
                Heading = st.Heading;

            if (st.IconSet)
                Icon = st.Icon;

            if (st.HotSpotSet)
                SetHotSpot(st.HotSpot_X, st.HotSpot_Y, st.HotSpotUnits_X, st.HotSpotUnits_Y);
        }
        #endregion

        #region Internal properties
        /// <summary>
        /// Are any style elements defined?
        /// </summary>
        public bool StyleSet
        {
            // This is true if any single element was ever assigned, even to its default value.
            get { return bColorSet || bColModeSet || bScaleSet || bHeadingSet || bIconSet || bHotSpotSet; }
        }
        /// <summary>
        /// Is the color element defined?
        /// </summary>
        public bool ColorSet
        {
            get { return bColorSet; }
        }
        /// <summary>
        /// Is the color mode element defined?
        /// </summary>
        public bool ColModeSet
        {
            get { return bColModeSet; }
        }
        /// <summary>
        /// Is the scale element defined?
        /// </summary>
        public bool ScaleSet
        {
            get { return bScaleSet; }
        }
        /// <summary>
        /// Is the heading element defined?
        /// </summary>
        public bool HeadingSet
        {
            get { return bHeadingSet; }
        }
        /// <summary>
        /// Is the icon URL element defined?
        /// </summary>
        public bool IconSet
        {
            get { return bIconSet; }
        }
        /// <summary>
        /// Is the hotspot element defined?
        /// </summary>
        public bool HotSpotSet
        {
            get { return bHotSpotSet; }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Color to use for icon.
        /// </summary>
        public Color ColorIcon
        {
            get { return _color; }
            set { _color = value; bColorSet = true; }
        }
        /// <summary>
        /// Mode for color of icon.
        /// </summary>
        public ColorModeEnum ColMode
        {
            get { return _colMode; }
            set { _colMode = value; bColModeSet = true; }
        }
        /// <summary>
        /// Scale of the icon.
        /// </summary>
        public double Scale
        {
            get { return _scale; }
            set { _scale = value; bScaleSet = true; }
        }
        /// <summary>
        /// Icon's heading relative to North in degrees.
        /// </summary>
        public double Heading
        {
            get { return _heading; }
            // The heading is normalised into 0..360. For example, 370 gives 10 and -30 gives 330.
            set {
                _heading = value;
                if (_heading >= 360)
                    _heading %= 360;
                else if (_heading < 0)
                    _heading = (360 - (Math.Abs(_heading) % 360)) % 360;
                
                bHeadingSet = true;
            }
        }
        /// <summary>
        /// URL of icon image.
        /// </summary>
        public string Icon
        {
            get { return _icon; }
            set { _icon = value; bIconSet = true; }
        }
        /// <summary>
        /// Position of the hot spot's x-coordinate.
        /// </summary>
        public double HotSpot_X
        {
            // The hot spot is read-only here, so the coordinates, units and flag can only change
            // together through SetHotSpot.
            get { return _x; }
        }
        /// <summary>
        /// Position of the hot spot's y-coordinate.
        /// </summary>
        public double HotSpot_Y
        {
            get { return _y; }
        }
        /// <summary>
        /// Units of the hot spot's x coordinate.
        /// </summary>
        public HotSpotUnitsEnum HotSpotUnits_X
        {
            get { return _xUnits; }
        }
        /// <summary>
        /// Units of the hot spot's y coordinate.
        /// </summary>
        public HotSpotUnitsEnum HotSpotUnits_Y
        {
            get { return _yUnits; }
        }
        #endregion

        #region External functions

        /// <summary>
        /// Sets the hotspot properties.
        /// </summary>
        /// <param name="x">X coordinate of hot spot.</param>
        /// <param name="y">Y coordinate of hot spot.</param>
        /// <param name="hsx">X units for hot spot (pixels, insetPixels, or fraction).</param>
        /// <param name="hsy">Y units for hot spot (pixels, insetPixels, or fraction).</param>
        public void SetHotSpot(double x, double y, HotSpotUnitsEnum hsx, HotSpotUnitsEnum hsy)
        {
            _x = x;
            _y = y;
            _xUnits = hsx;
            _yUnits = hsy;
            bHotSpotSet = true;
        }
        #endregion
    }
    #endregion

    #region Label

    /// <summary>
    /// KML "LabelStyle"
    /// </summary>
    public class LabelStyle
    {
        /// <summary>
        /// A flag per value works the same way as in IconStyle, so merges copy only the values that
        /// were set.
        /// </summary>
        Color _color;
        ColorModeEnum _colMode;
        double _scale;

        bool bColorSet, bColModeSet, bScaleSet;

        /// <summary>
        /// Constructor
        /// </summary>
        public LabelStyle()
        {
            bColorSet = bColModeSet = bScaleSet = false;
        }
        #region Internal functions
        /// <summary>
        /// Merge another LabelStyle with this one. Only defined features are copied over rather than taking
        /// a complete copy.
        /// </summary>
        /// <param name="st">New LabelStyle element to merge into this existing one.</param>
        internal void Merge(LabelStyle st)
        {
            if (st.ColModeSet)
                ColMode = st.ColMode;

            if (st.ColorSet)
                ColorLabel = st.ColorLabel;

            if (st.ScaleSet)
                Scale = st.Scale;
        }
        #endregion
        #region Internal properties

        /// <summary>
        /// Are any style elements defined?
        /// </summary>
        public bool StyleSet
        {
            get { return bColorSet || bColModeSet || bScaleSet; }
        }
        /// <summary>
        /// Is the color element defined?
        /// </summary>
        public bool ColorSet
        {
            get { return bColorSet; }
        }
        /// <summary>
        /// Is the color mode element defined?
        /// </summary>
        public bool ColModeSet
        {
            get { return bColModeSet; }
        }
        /// <summary>
        /// Is the scale element defined?
        /// </summary>
        public bool ScaleSet
        {
            get { return bScaleSet; }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Color used for label text.
        /// </summary>
        public Color ColorLabel
        {
            get { return _color; }
            set { _color = value; bColorSet = true; }
        }
        /// <summary>
        /// Mode for color of label.
        /// </summary>
        public ColorModeEnum ColMode
        {
            get { return _colMode; }
            set { _colMode = value; bColModeSet = true; }
        }
        /// <summary>
        /// Scale of the label.
        /// </summary>
        public double Scale
        {
            get { return _scale; }
            set { _scale = value; bScaleSet = true; }
        }
        #endregion
    }
    #endregion

    #region Line

    /// <summary>
    /// KML "LineStyle"
    /// </summary>
    public class LineStyle
    {
        /// <summary>
        /// Width is unsigned, so a negative width cannot be stored.
        /// </summary>
        Color _color;
        uint _width;
        ColorModeEnum _colMode;

        bool bColorSet, bColModeSet, bWidthSet;

        /// <summary>
        /// Constructor
        /// </summary>
        public LineStyle()
        {
            bColorSet = bColModeSet = bWidthSet = false;
        }
        #region Internal functions
        /// <summary>
        /// Merge another LineStyle with this one. Only defined features are copied over rather than taking
        /// a complete copy.
        /// </summary>
        /// <param name="st">New LineStyle element to merge into this existing one.</param>
        internal void Merge(LineStyle st)
        {
            if (st.ColModeSet)
                ColMode = st.ColMode;
            
            if (st.ColorSet)
                ColorLine = st.ColorLine;

            if (st.WidthSet)
                Width = st.Width;
        }
        #endregion
        #region Internal properties

        /// <summary>
        /// Are any style elements defined?
        /// </summary>
        public bool StyleSet
        {
            get { return bColorSet || bColModeSet || bWidthSet; }
        }
        /// <summary>
        /// Is the color element defined?
        /// </summary>
        public bool ColorSet
        {
            get { return bColorSet; }
        }
        /// <summary>
        /// Is the color mode element defined?
        /// </summary>
        public bool ColModeSet
        {
            get { return bColModeSet; }
        }
        /// <summary>
        /// Is the width element defined?
        /// </summary>
        public bool WidthSet
        {
            get { return bWidthSet; }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Color to use for line.
        /// </summary>
        public Color ColorLine
        {
            get { return _color; }
            set { _color = value; bColorSet = true; }
        }
        /// <summary>
        /// Mode for color of line.
        /// </summary>
        public ColorModeEnum ColMode
        {
            get { return _colMode; }
            set { _colMode = value; bColModeSet = true; }
        }
        /// <summary>
        /// Width of line.
        /// </summary>
        public uint Width
        {
            get { return _width; }
            set { _width = value; bWidthSet = true; }
        }
        #endregion
    }
    #endregion

	#region Polygon
    /// <summary>
    /// KML "PolyStyle"
    /// </summary>
    public class PolyStyle
    {
        /// <summary>
        /// The set flags drive Merge. Fill is also set implicitly by ColorPoly.
        /// </summary>
        Color _color;
        ColorModeEnum _colMode;
        bool _fill;
        bool _outline;

        bool bColorSet, bColModeSet, bFillSet, bOutlineSet;

        /// <summary>
        /// Constructor
        /// </summary>
        public PolyStyle()
        {
            bColorSet = bColModeSet = bFillSet = bOutlineSet = false;
        }
        #region Internal functions
        /// <summary>
        /// Merge another PolyStyle with this one. Only defined features are copied over rather than taking
        /// a complete copy.
        /// </summary>
        /// <param name="st">New PolyStyle element to merge into this existing one.</param>
        internal void Merge(PolyStyle st)
        {
            if (st.ColModeSet)
                ColMode = st.ColMode;
            
            if (st.ColorSet)
                ColorPoly = st.ColorPoly;

            if (st.FillSet)
                Fill = st.Fill;
            
            if (st.OutlineSet)
                Outline = st.Outline;
        }
        #endregion
        #region Internal properties
        /// <summary>
        /// Are any style elements defined?
        /// </summary>
        public bool StyleSet
        {
            get { return bColorSet || bColModeSet || bFillSet || bOutlineSet; }
        }
        /// <summary>
        /// Is the color element defined?
        /// </summary>
        public bool ColorSet
        {
            get { return bColorSet; }
        }
        /// <summary>
        /// Is the color mode element defined?
        /// </summary>
        public bool ColModeSet
        {
            get { return bColModeSet; }
        }
        /// <summary>
        /// Is the fill element defined?
        /// </summary>
        public bool FillSet
        {
            get { return bFillSet; }
        }
        /// <summary>
        /// Is the outline element defined?
        /// </summary>
        public bool OutlineSet
        {
            get { return bOutlineSet; }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Polygon interior color.
        /// </summary>
        public Color ColorPoly
        {
            get { return _color; }
            set { 
                _color = value; 
                bColorSet = true;
                // Setting a colour turns fill on only if fill was never set. Setting Fill=false
                // and then a colour keeps it off. Setting a colour and then Fill=false also ends
                // up off.
                if (!bFillSet)
                {
                    // Automatically turn filling ON if its OFF, but don't change
                    // the explicit state if its already there
                    bFillSet = true;
                    _fill = true;
                }
            }
        }
        /// <summary>
        /// Color Mode for polygon interior color.
        /// </summary>
        public ColorModeEnum ColMode
        {
            get { return _colMode; }
            set { _colMode = value; bColModeSet = true; }
        }
        /// <summary>
        /// Does the polygon interior get filled?
        /// </summary>
        public bool Fill
        {
            get { return _fill; }
            set { _fill = value; bFillSet = true; }
        }
        /// <summary>
        /// Does the polygon edge have an outline?
        /// </summary>
        public bool Outline
        {
            get { return _outline; }
            set { _outline = value; bOutlineSet = true; }
        }

        #endregion
    }
    #endregion

    #region Balloon Style
    /// <summary>
    /// KML "BalloonStyle"
    /// </summary>
    public class BalloonStyle
    {
        /// <summary>
        /// Each of the four balloon values has its own set flag, which Merge and StyleSet use.
        /// </summary>
        Color _colorBG;
        Color _colorText;
        DisplayModeEnum _displayMode;
        string _text;

        bool bColorBGSet, bColorTextSet, bDisplayModeSet, bTextSet;

        /// <summary>
        /// Constructor
        /// </summary>
        public BalloonStyle()
        {
            bColorBGSet = bColorTextSet = bDisplayModeSet = bTextSet = false;
        }
        #region Internal functions
        /// <summary>
        /// Merge another BalloonStyle with this one. Only defined features are copied over rather than taking
        /// a complete copy.
        /// </summary>
        /// <param name="st">New BalloonStyle element to merge into this existing one.</param>
        internal void Merge(BalloonStyle st)
        {
            if (st.DisplayModeSet)
                DisplayMode = st.DisplayMode;

            if (st.ColorBGSet)
                ColorBG = st.ColorBG;

            if (st.ColorTextSet)
                ColorText = st.ColorText;

            if (st.TextSet)
                Text = st.Text;
        }
        #endregion
        #region Internal properties
        /// <summary>
        /// Are any style elements defined?
        /// </summary>
        public bool StyleSet
        {
            get { return bColorBGSet || bColorTextSet || bDisplayModeSet || bTextSet; }
        }
        /// <summary>
        /// Is the background color element defined?
        /// </summary>
        public bool ColorBGSet
        {
            get { return bColorBGSet; }
        }
        /// <summary>
        /// Is the text style color element defined?
        /// </summary>
        public bool ColorTextSet
        {
            get { return bColorTextSet; }
        }
        /// <summary>
        /// Is the display mode element defined?
        /// </summary>
        public bool DisplayModeSet
        {
            get { return bDisplayModeSet; }
        }
        /// <summary>
        /// Is the text element defined?
        /// </summary>
        public bool TextSet
        {
            get { return bTextSet; }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Color used for the background of the balloon.
        /// </summary>
        public Color ColorBG
        {
            get { return _colorBG; }
            set { _colorBG = value; bColorBGSet = true; }
        }
        /// <summary>
        /// Foreground color for text.
        /// </summary>
        public Color ColorText
        {
            get { return _colorText; }
            set { _colorText = value; bColorTextSet = true; }
        }
        /// <summary>
        /// Display mode of the balloon.
        /// </summary>
        public DisplayModeEnum DisplayMode
        {
            get { return _displayMode; }
            set { _displayMode = value; bDisplayModeSet = true; }
        }
        /// <summary>
        /// Text displayed in the balloon.
        /// </summary>
        public string Text
        {
            get { return _text; }
            set { _text = value; bTextSet = true; }
        }
        #endregion
    }
    #endregion

    #region ListStyle
    /// <summary>
    /// KML "ListStyle"
    /// </summary>
    public class ListStyle
    {
        Color _color;
        ListItemTypeEnum _listType;
        /// <summary>
        /// Slots are indexed by the numeric value of ItemIconTypeEnum.
        /// </summary>
        public const int NUM_ITEMICON_TYPES = 6;
        string []_itemIcons = new string[NUM_ITEMICON_TYPES];

        bool bColorSet, bListTypeSet, bItemIconSet;

        /// <summary>
        /// Constructor
        /// </summary>
        public ListStyle()
        {
            bColorSet = bListTypeSet = bItemIconSet = false;
            // This default is set without raising the flag, so Merge does not copy it and
            // ListTypeSet stays false.
            _listType = ListItemTypeEnum.Check;
            
            // Every slot starts as "", so GetItemIcon gives "" rather than null for an icon that
            // was never set.
            for (int ii=0; ii<NUM_ITEMICON_TYPES; ii++)
                _itemIcons[ii] = "";
        }
        #region Internal functions
        /// <summary>
        /// Merge another ListStyle with this one. Only defined features are copied over rather than taking
        /// a complete copy.
        /// </summary>
        /// <param name="st">New ListStyle element to merge into this existing one.</param>
        internal void Merge(ListStyle st)
        {
            if (st.ColorBGSet)
                ColorBG = st.ColorBG;
            
            if (st.ListTypeSet)
                ListType = st.ListType;

            // Once any icon is set in the source, all six slots are copied, so empty source slots
            // overwrite existing icons.
            if (st.ItemIconSet)
            {
                for (int ii = 0; ii < NUM_ITEMICON_TYPES; ii++)
                    SetItemIcon((ItemIconTypeEnum)ii, st.GetItemIcon((ItemIconTypeEnum)ii));
            }
        }
        #endregion

        #region Internal properties
        /// <summary>
        /// Are any style elements defined?
        /// </summary>
        public bool StyleSet
        {
            get { return bColorSet || bListTypeSet || bItemIconSet; }
        }
        /// <summary>
        /// Is the background color element defined?
        /// </summary>
        public bool ColorBGSet
        {
            // The background colour uses the general colour flag.
            get { return bColorSet; }
        }
        /// <summary>
        /// Is the list type element defined?
        /// </summary>
        public bool ListTypeSet
        {
            get { return bListTypeSet; }
        }
        /// <summary>
        /// Are any item icons defined?
        /// </summary>
        public bool ItemIconSet
        {
            get { return bItemIconSet; }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Background color of list box.
        /// </summary>
        public Color ColorBG
        {
            get { return _color; }
            set { _color = value; bColorSet = true; }
        }
        /// <summary>
        /// How a list is presented. Radio folder can only have one feature visible at a time. Check off (default) provides a check-box
        /// so that features can be toggled.
        /// </summary>
        public ListItemTypeEnum ListType
        {
            get { return _listType; }
            set { _listType = value; bListTypeSet = true; }
        }
        #endregion
        #region Internal functions
        /// <summary>
        /// Sets the item icon for an item at the supplied ItemIconTypeEnum. Url is the path to a valid icon.
        /// </summary>
        /// <param name="ii">The ItemIconTypeEnum for which we want to define this icon with.</param>
        /// <param name="url">The path to the icon image.</param>
        public void SetItemIcon(ItemIconTypeEnum ii, string url)
        {

            // The enum can hold any integer, so out-of-range values are ignored silently and leave
            // the flag unchanged.
            if (ii < 0) return;
            if ((int) ii >= NUM_ITEMICON_TYPES) return;
            
            _itemIcons[(int) ii] = url;
            bItemIconSet = true;
        }
        /// <summary>
        /// Get the item icon URL for the requested icon type. Returns an empty string ("") if not defined.
        /// </summary>
        /// <param name="ii">The required ItemIconTypeEnum.</param>
        public string GetItemIcon(ItemIconTypeEnum ii)
        {
            // An out-of-range type gives "" rather than throwing.
            if (ii < 0) return "";
            if ((int) ii >= NUM_ITEMICON_TYPES) return "";
            
            return _itemIcons[(int) ii];
        }
        #endregion
    }
    #endregion

    public class KMLStyle
    {
        #region private variables

        private static int _nUnknownCounter = 1;
        private IconStyle _iconStyle;
        private LabelStyle _labelStyle;
        private LineStyle _lineStyle;
        private PolyStyle _polyStyle;
        private BalloonStyle _balloonStyle;
        private ListStyle _listStyle;
        private string _name;
        private bool _nullName;

        #endregion

        #region constructor/destructors

        public KMLStyle(string nm)
        {
            _nullName = (nm == null) || (nm.Length == 0);
            _name = (_nullName == true) ? "unknown" + _nUnknownCounter++.ToString() : nm;
            _iconStyle = new IconStyle();
            _labelStyle = new LabelStyle();
            _lineStyle = new LineStyle();
            _polyStyle = new PolyStyle();
            _balloonStyle = new BalloonStyle();
            _listStyle = new ListStyle();
        }

        private KMLStyle() { }

        #endregion

        #region public readonly properties

        public string Name { get { return _name; } }

        public bool NullName { get { return _nullName; } }

        public IconStyle Icon { get { return _iconStyle; } }

        public LabelStyle Label { get { return _labelStyle; } }

        public LineStyle Line { get { return _lineStyle; } }

        public PolyStyle Poly { get { return _polyStyle; } }

        public BalloonStyle Balloon { get { return _balloonStyle; } }

        public ListStyle List { get { return _listStyle; } }

        #endregion

        #region public methods

        internal void Merge(KMLStyle st)
        {
            if (_nullName && (!st.NullName))
            {
                _name = st.Name;
                _nullName = false;
            }
            _iconStyle.Merge(st.Icon);
            _labelStyle.Merge(st.Label);
            _lineStyle.Merge(st.Line);
            _polyStyle.Merge(st.Poly);
            _balloonStyle.Merge(st.Balloon);
            _listStyle.Merge(st.List);
        }

        public static string ColorModeAsString(ColorModeEnum cm)
        {
            switch (cm)
            {
                case ColorModeEnum.Normal:
                    return "normal";
                case ColorModeEnum.Random:
                    return "random";
                default:
                    return "";
            }
        }

        public static ColorModeEnum ColorModeFromString(string cm)
        {
            string sVal = cm.ToLower();
            switch (sVal)
            {
                case "normal":
                    return ColorModeEnum.Normal;
                case "random":
                    return ColorModeEnum.Random;
                default:
                    return ColorModeEnum.Normal;
            }
        }

        public static string HotSpotUnitsAsString(HotSpotUnitsEnum hsu)
        {
            switch (hsu)
            {
                case HotSpotUnitsEnum.Pixels:
                    return "pixels";
                case HotSpotUnitsEnum.Fraction:
                    return "fraction";
                case HotSpotUnitsEnum.InsetPixels:
                    return "insetPixels";
                default:
                    return "";
            }
        }

        public static HotSpotUnitsEnum HotSpotUnitsFromString(string hsu)
        {
            string sVal = hsu.ToLower();
            switch (sVal)
            {
                case "pixels":
                    return HotSpotUnitsEnum.Pixels;
                case "fraction":
                    return HotSpotUnitsEnum.Fraction;
                case "insetpixels":
                    return HotSpotUnitsEnum.InsetPixels;
                default:
                    return HotSpotUnitsEnum.Pixels;
            }
        }

        public static string DisplayModeAsString(DisplayModeEnum dm)
        {
            switch (dm)
            {
                case DisplayModeEnum.Default:
                    return "default";
                case DisplayModeEnum.Hide:
                    return "hide";
                default:
                    return "";
            }
        }

        public static DisplayModeEnum DisplayModeFromString(string dm)
        {
            string sVal = dm.ToLower();
            switch (sVal)
            {
                case "default":
                    return DisplayModeEnum.Default;
                case "hide":
                    return DisplayModeEnum.Hide;
                default:
                    return DisplayModeEnum.Default;
            }
        }

        public static string ListItemTypeAsString(ListItemTypeEnum li)
        {
            switch (li)
            {
                case ListItemTypeEnum.Check:
                    return "check";
                case ListItemTypeEnum.RadioFolder:
                    return "radioFolder";
                case ListItemTypeEnum.CheckOffOnly:
                    return "checkOffOnly";
                case ListItemTypeEnum.CheckHideChildren:
                    return "checkHideChildren";
                default:
                    return "";
            }
        }

        public static ListItemTypeEnum ListItemTypeFromString(string li)
        {
            string sVal = li.ToLower();
            switch (sVal)
            {
                case "check":
                    return ListItemTypeEnum.Check;
                case "radiofolder":
                    return ListItemTypeEnum.RadioFolder;
                case "checkoffonly":
                    return ListItemTypeEnum.CheckOffOnly;
                case "checkhidechildren":
                    return ListItemTypeEnum.CheckHideChildren;
                default:
                    return ListItemTypeEnum.Check;
            }
        }

        public static string ItemIconTypeAsString(ItemIconTypeEnum ii)
        {
            switch (ii)
            {
                case ItemIconTypeEnum.Open:
                    return "open";
                case ItemIconTypeEnum.Closed:
                    return "closed";
                case ItemIconTypeEnum.Error:
                    return "error";
                case ItemIconTypeEnum.Fetching0:
                    return "fetching0";
                case ItemIconTypeEnum.Fetching1:
                    return "fetching1";
                case ItemIconTypeEnum.Fetching2:
                    return "fetching2";
                default:
                    return "";
            }
        }

        public static ItemIconTypeEnum ItemIconTypeFromString(string ii)
        {
            string sVal = ii.ToLower();
            switch (sVal)
            {
                case "open":
                    return ItemIconTypeEnum.Open;
                case "closed":
                    return ItemIconTypeEnum.Closed;
                case "error":
                    return ItemIconTypeEnum.Error;
                case "fetching0":
                    return ItemIconTypeEnum.Fetching0;
                case "fetching1":
                    return ItemIconTypeEnum.Fetching1;
                case "fetching2":
                    return ItemIconTypeEnum.Fetching2;
                default:
                    return ItemIconTypeEnum.Open;
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;

namespace KMLLib
{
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

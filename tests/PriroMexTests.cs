using System;
using System.Globalization;
using Interop.MapPoint;
using PriroMex;
using Xunit;

namespace Tests
{
    public class MPCoordTests
    {
        /// <summary>
        /// MPCoord takes latitude then longitude.
        /// </summary>
        static readonly MPCoord London = new MPCoord(51.5074, -0.1278);
        static readonly MPCoord Paris = new MPCoord(48.8566, 2.3522);

        [Fact]
        public void DistanceAndBearingBetweenCities()
        {
            Assert.Equal(213.336, London.Distance(Paris), 3);
            Assert.Equal(148.1156, London.Bearing(Paris) * MPUtility.RAD2DEG, 4);
            // westward bearings stay in [0, 2pi)
            Assert.Equal(330.0211, Paris.Bearing(London) * MPUtility.RAD2DEG, 4);
        }

        [Fact]
        public void NavigatingBearingAndDistanceReachesTheTarget()
        {
            // NavigateBearingDistance takes a distance in radians, not the unit Distance returns.
            // EquivalentTo allows for rounding on the round trip.
            MPCoord there = London.NavigateBearingDistance(London.Bearing(Paris), London.DistanceRadians(Paris));
            Assert.True(there.EquivalentTo(Paris));
            MPCoord back = there.NavigateBearingDistance(there.Bearing(London), there.DistanceRadians(London));
            Assert.True(back.EquivalentTo(London));
        }

        [Fact]
        public void TextReadsBackAsLatitudeThenLongitude()
        {
            MPCoord cd = new MPCoord(-33.8567844, 151.213108);
            CultureInfo old = CultureInfo.CurrentCulture;
            // The culture is switched to show that ToString always writes '.' decimals and ','
            // between values.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string text = cd.ToString();
            System.Threading.Thread.CurrentThread.CurrentCulture = old;
            Assert.Equal("-33.8567844,151.213108", text);
            // the GML import's rule: split on ',' and parse with '.' decimals
            NumberFormatInfo nfi = new NumberFormatInfo { NumberDecimalSeparator = "." };
            string[] s = text.Split(',');
            MPCoord back = new MPCoord(Convert.ToDouble(s[0], nfi), Convert.ToDouble(s[1], nfi));
            Assert.Equal(0, back.CompareTo(cd));
        }

        [Fact]
        public void OrderedByLongitudeThenLatitude()
        {
            MPCoordSet set = new MPCoordSet();
            set.Add(new MPCoord(10, 5));
            set.Add(new MPCoord(-10, 5));
            set.Add(new MPCoord(0, -170));
            // Add still returns true for this near-duplicate of (10, 5), but no fourth entry is
            // made.
            Assert.True(set.Add(new MPCoord(10.000001, 5.000001)));
            Assert.Equal(3, set.Size);
            // (0, -170) comes first by longitude. The two at longitude 5 are then ordered by
            // latitude.
            Assert.Equal(-170, set[0].Longitude);
            Assert.Equal(-10, set[1].Latitude);
            Assert.Equal(10, set[2].Latitude);
            // a longitude past 180 comes back into range
            Assert.Equal(-170, new MPCoord(0, 190).Longitude, 9);
        }
    }

    public class LicenceTests
    {
        [Fact]
        public void KeystoreRoundTripsThroughBase32()
        {
            KeyVerifier kv = new KeyVerifier();
            DateTime stamp = new DateTime(2026, 3, 4, 5, 6, 7);
            string store = kv.EncodeKeyStore("Jane Smith", stamp, "ABCD-EFGH", true, false);
            // The store holds only Base32 letters and digits 2-7.
            Assert.Matches("^[A-Z2-7]+$", store);
            string name, key;
            DateTime time;
            bool ext, v1;
            kv.DecodeKeyStore(store, out name, out time, out key, out ext, out v1);
            Assert.Equal("Jane Smith", name);
            Assert.Equal(stamp, time);
            Assert.Equal("ABCD-EFGH", key);
            Assert.True(ext);
            Assert.False(v1);
            // Undecodable input yields the name "(corrupt keystore)" instead of throwing.
            kv.DecodeKeyStore("NOT*BASE32", out name, out time, out key, out ext, out v1);
            Assert.Equal("(corrupt keystore)", name);
        }

        [Fact]
        public void FreshStoreIsATrialAndAnOldOneHasExpired()
        {
            // Reset gives a fresh 14-day trial. Each test resets again at the end so the next one
            // does not inherit the stamp.
            Licence.Reset();
            KeyVerifier kv = new KeyVerifier();
            Assert.True(kv.TrialLicense);
            Assert.Equal(14, kv.DaysLeft);
            Assert.False(kv.Expired);

            Licence.StampTrial(15);
            kv = new KeyVerifier();
            // 14 - 15 would be -1, so DaysLeft stops at 0 and the trial is expired.
            Assert.Equal(0, kv.DaysLeft);
            Assert.True(kv.Expired);
            Licence.Reset();
        }

        [Fact]
        public void MadeUpKeyIsRefusedAndTheTrialStays()
        {
            Licence.StampTrial(3);
            KeyVerifier kv = new KeyVerifier();
            Assert.False(kv.CheckAndSetKey("Jane Smith", "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z2345-67AB"));
            Assert.False(kv.CheckAndSetKey("Jane Smith", "AB"));
            Assert.True(kv.TrialLicense);
            // 14 - 3 = 11. Refused keys leave the trial as it was, and a new verifier reads the
            // same figure.
            Assert.Equal(11, kv.DaysLeft);
            Assert.False(kv.Expired);
            Assert.Equal(11, new KeyVerifier().DaysLeft);
            Licence.Reset();
        }
    }

    public class ShapeControllerTests
    {
        [Fact]
        public void NamesAreNeverOnesAlreadyOnTheMap()
        {
            Map map = new Application().ActiveMap;
            ShapeController.ActiveMap = map;
            // Forty shapes take up MPSS1 to MPSS40, and the made name must differ from every one.
            for (int i = 1; i <= 40; i++)
                map.Shapes.AddPolyline(AddIn.Ring(map, 0, 0, 1, 1, 0, 1)).Name = "MPSS" + i;
            string made = ShapeController.NameFactory.CreateNewName();
            foreach (Shape s in map.Shapes)
                Assert.NotEqual(made, s.Name);

            Shape first = map.Shapes.AddPolyline(AddIn.Ring(map, 0, 0, 1, 1, 0, 1));
            first.Name = "Field";
            Shape second = map.Shapes.AddPolyline(AddIn.Ring(map, 2, 2, 3, 3, 2, 3));
            second.Name = "Field";
            // Wrapping a shape whose name is already taken renames both the wrapper and the map
            // shape to the same new name.
            MPShape wrapped = new MPShape(second, new ParameterModel());
            Assert.NotEqual("Field", wrapped.Name);
            Assert.Equal(wrapped.Name, second.Name);
            // CheckNameIsUnique returns a different name once that name is on the map.
            Assert.NotEqual(wrapped.Name, ShapeController.NameFactory.CheckNameIsUnique(wrapped.Name));
        }

        [Fact]
        public void StraightLinesAreNotUsable()
        {
            Map map = new Application().ActiveMap;
            // A two-point straight line is refused, while an open three-point polyline and a
            // closed ring are both accepted.
            Assert.False(ShapeController.IsShapeUsable(map.Shapes.AddLine(map.GetLocation(0, 0), map.GetLocation(1, 1))));
            Assert.True(ShapeController.IsShapeUsable(map.Shapes.AddPolyline(new[] { map.GetLocation(0, 0), map.GetLocation(1, 1), map.GetLocation(1, 2) })));
            Assert.True(ShapeController.IsShapeUsable(map.Shapes.AddPolyline(AddIn.Ring(map, 0, 0, 1, 1, 0, 1))));
        }
    }
}

/*
 * Maps a palette index from 0 to 39 to an RGB color using three parallel tables, where entry i of
 * RedTable, GreenTable and BlueTable together form one color. An MPColor holds one index, and its
 * constructors fall back to 39, which is black (0,0,0). Its properties read the tables at that
 * index, while the static helpers turn a raw index straight into a System.Drawing color or an OLE
 * color integer.
 */
using System;
using System.Drawing;

namespace PriroMex {

  public class MPColor {
		internal const int MIN_IDX = 0;
		internal const int MAX_IDX = 39;
		internal const int NUM_COLORS = 40;

		/// <summary>
		/// Shared instances, so by the tables BLACK is (0,0,0), WHITE is (255,255,255) and RED is
		/// (255,0,0).
		/// </summary>
		internal static readonly MPColor BLACK = new MPColor(39);
    internal static readonly MPColor WHITE = new MPColor(34);
    internal static readonly MPColor RED   = new MPColor(32);

    private int _idx = MAX_IDX;   // index between MIN_IDX and MAX_IDX
    internal MPColor() {          // Default constructor
       _idx = MAX_IDX;
    }
    /// <summary>
    /// Any value outside 0..39 keeps the default, so both new MPColor(40) and new MPColor(-1) give
    /// index 39, which is black.
    /// </summary>
    internal MPColor(int i) {
      _idx = MAX_IDX;   // default index
      if (i>=MIN_IDX && i<=MAX_IDX) {
        _idx = i;
      }
    }
    internal MPColor(MPColor c) {
      _idx = c.Index;
    }

		/// <summary>
		/// Lets an MPColor be passed wherever an int index is expected, and a null c throws
		/// NullReferenceException.
		/// </summary>
		public static implicit operator int(MPColor c) {
			return c.Index;
		}

    internal int Index {
      get { return _idx; }
    }

    internal int Red {
      get { return RedTable[_idx]; }
    }

    internal int Green {
      get { return GreenTable[_idx]; }
    }

    internal int Blue {
      get { return BlueTable[_idx]; }
    }

		/// <summary>
		/// Alpha is always 255, so the color is fully opaque; for index 32 this gives (255,0,0).
		/// </summary>
		internal System.Drawing.Color SystemColor {
			get { return System.Drawing.Color.FromArgb(255, Red, Green, Blue); }
		}

		/// <summary>
		/// idx is not checked here, so any value outside 0..39 throws IndexOutOfRangeException.
		/// </summary>
		internal static System.Drawing.Color IndexToSystemColor(int idx) {
			return System.Drawing.Color.FromArgb(255, RedTable[idx], GreenTable[idx], BlueTable[idx]);
		}

		/// <summary>
		/// ToOle packs the channels with red in the low byte, so white (index 34) becomes 0xFFFFFF.
		/// </summary>
		internal static int IndexToOLEColor(int idx) {
			return System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(255, RedTable[idx], GreenTable[idx], BlueTable[idx]));
		}
    #region Color Tables
    /// <summary>
    /// Each table needs exactly NUM_COLORS entries in the same order, and the compiler rejects an
    /// initializer with a different count.
    /// </summary>
    internal static readonly int[] RedTable = new int[NUM_COLORS] {   // New color table
         153,  // 0
         255,  // 1
         255,  // 2
         128,  // 3
         204,  // 4
           0,  // 5
           0,  // 6
          51,  // 7
         102,  // 8
          51,  // 9
           0,  // 10
         153,  // 11
           0,  // 12
			     0,  // 13
			     0,  // 14
			    51,  // 15
			   204,  // 16
			    51,  // 17
			   0,   // 18
			    0,  // 19
			    0,  // 20
			  204,  // 21
			  153,  // 22
			  255,  // 23
			  128,  // 24
			   51,  // 25
			  255,  // 26
			  255,  // 27
			  255,  // 28
			  255,  // 29
			  255,  // 30
			  153,  // 31
			  255,  // Red                  32
			  128,  // 33
			  255,  // White                34
			  192,  // 35
	      150,  // 36
	      128,  // 37
	       51,  // 38
	        0,  // Black                39
    };

    internal static readonly int[] GreenTable = new int[NUM_COLORS] {
          51,
         153,
           0,
           0,
         153,
           0,
           0,
          51,
         102,
         102,
          51,
         204,
         204,
         255,
         128,
         204,
         255,
         153,
         255,
         128,
          51,
         255,
         204,
         255,
         128,
          51,
         255,
         204,
         153,
         204,
         102,
          51,
         0,
           0,
         255,
         192,
         150,
         128,
          51,
           0
    };

    internal static readonly int[] BlueTable = new int[NUM_COLORS] {
         102,
         204,
         255,
         128,
         255,
         255,
         128,
         153,
         153,
         255,
         102,
         255,
         255,
				 255,
				 128,
				 204,
				 255,
				 102,
				   0,
				   0,
				   0,
				 204,
				   0,
				   0,
				   0,
				   0,
				 153,
				   0,
				   0,
				 153,
				   0,
				   0,
				   0,
				   0,
         255,
         192,
         150,
         128,
          51,
           0
    };


    #endregion
  }
}

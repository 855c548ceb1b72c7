using System;
using System.Text;

namespace PriroMex
{
	/// <summary>
	/// Base32 with the upper-case alphabet A-Z, 2-7 and no padding
	/// </summary>
	internal static class Base32
	{
		private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

		/// <summary>
		/// Encodes 5 bits per character; the last group is padded with zero bits.
		/// </summary>
		internal static string ToBase32(byte[] data)
		{
			StringBuilder sb = new StringBuilder((data.Length * 8 + 4) / 5);
			int buffer = 0;
			int bits = 0;
			foreach (byte b in data)
			{
				buffer = (buffer << 8) | b;
				bits += 8;
				while (bits >= 5)
				{
					bits -= 5;
					sb.Append(Alphabet[(buffer >> bits) & 0x1F]);
				}
			}
			if (bits > 0)
				sb.Append(Alphabet[(buffer << (5 - bits)) & 0x1F]);
			return sb.ToString();
		}

		/// <summary>
		/// Decodes to exactly 5n/8 bytes, rounded down; a character outside the alphabet throws
		/// FormatException.
		/// </summary>
		internal static byte[] FromBase32(string s)
		{
			byte[] data = new byte[s.Length * 5 / 8];
			int buffer = 0;
			int bits = 0;
			int index = 0;
			foreach (char c in s)
			{
				int value = Alphabet.IndexOf(c);
				if (value < 0)
					throw new FormatException("Not a Base32 character: " + c);
				buffer = (buffer << 5) | value;
				bits += 5;
				if (bits >= 8)
				{
					bits -= 8;
					if (index < data.Length)
						data[index++] = (byte)(buffer >> bits);
				}
			}
			return data;
		}
	}
}

using System;

namespace PriroMex
{
	/// <summary>
	/// Compuate an Adler-16 checksum
	/// </summary>
	internal sealed class Adler16 : CheckSum
	{
		/// <summary>
		/// The checksum is 16 bits, so callers read the last 2 bytes of a key as the stored sum.
		/// </summary>
		public override int Size
		{
			// This class generates 16-bit checksum
			get { return 2; }
		}

        public override uint Compute(byte[] data)
        {
            // Check that the data is not null
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            uint a = 1;     // Start at 1 (and not 0)
            uint b = 0;     // The sum of all 'a' values
            int count = data.Length;
            int index = 0;

            while (count > 0)
            {
                // Summing at most 5552 bytes before reducing keeps b well inside the uint range,
                // so neither sum overflows between reductions.
                int block = (count < 5552) ? count : 5552;
                count -= block;

                do
                {
                    // Adler computes checksums over bytes
                    // So we just convert back to a single byte.
                    a += data[index++];
                    b += a;
                } while (--block > 0);

                // Both sums stay below 251 here, so each fits in one byte of the result.
                a %= 251;		// Mod 251 (max prime below 256)
                b %= 251;
            }

            // Final checksum: b MUCH higher than a so combine differently!
            return((b << 8) | a);
        }
	}
}

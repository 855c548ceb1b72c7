using System;

namespace PriroMex
{
	/// <summary>
	/// Base of the checksums used to verify keys
	/// </summary>
	internal abstract class CheckSum
	{
		/// <summary>
		/// Size of the checksum in bytes
		/// </summary>
		public abstract int Size { get; }

		public abstract uint Compute(byte[] data);
	}
}

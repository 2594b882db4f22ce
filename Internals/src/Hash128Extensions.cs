/*
 * Reads the two 64-bit halves of a Hash128.
 */
using UnityEngine;

namespace Internals
{
	public static class Hash128Extensions
	{
		public static void GetValues(this Hash128 hash, out ulong a, out ulong b)
		{
			a = hash.u64_0;
			b = hash.u64_1;
		}

		public static ulong GetHashLong(this Hash128 hash)
		{
			// XOR folds both halves into one value; identical halves yield zero.
			return hash.u64_0 ^ hash.u64_1;
		}
	}
}

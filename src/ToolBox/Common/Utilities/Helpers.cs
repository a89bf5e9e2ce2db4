using System;
using System.Text;
using Rei.Random;
using UnityEngine;

namespace GaltaRio.ToolBox.Common.Utilities
{
	public static class Helpers
	{
		private static System.Random _rng = new CompatilizedRandom(new Well(getUnixEpochTimestamp()));

		public static string getDeviceUniqueIdentifier()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}

		/// <summary>
		/// aLength random decimal digits.
		/// </summary>
		public static string getNumericString(int aLength)
		{
			StringBuilder digits = new StringBuilder();
			for(int i = 0; i < aLength; i++)
			{
				digits.Append(Range(_rng, 0, 9));
			}
			return digits.ToString();
		}

		public static int getUnixEpochTimestamp()
		{
			return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		public static System.Random getRNG()
		{
			return _rng;
		}

		/// <summary>
		/// A random integer from aMin to aMax, both ends included.
		/// </summary>
		public static int Range(System.Random aRng, int aMin, int aMax)
		{
			return aRng.Next(aMin, aMax + 1);
		}

		/// <summary>
		/// A random number from aMin to aMax.
		/// </summary>
		public static float Range(System.Random aRng, float aMin, float aMax)
		{
			return aMin + (float)aRng.NextDouble() * (aMax - aMin);
		}
	}
}

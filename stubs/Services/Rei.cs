// Stand-in for the Rei.Random library: a WELL512 generator behind a System.Random-like front.
using System;

namespace Rei.Random
{
	/// <summary>WELL512a pseudo-random generator seeded from one integer.</summary>
	public class Well
	{
		private readonly uint[] m_state = new uint[16];
		private int m_index;

		public Well(int seed)
		{
			uint s = (uint)seed;
			for (int i = 0; i < 16; i++)
			{
				s = 1812433253u * (s ^ (s >> 30)) + (uint)i + 1;
				m_state[i] = s;
			}
		}

		public uint NextUInt32()
		{
			uint a = m_state[m_index];
			uint c = m_state[(m_index + 13) & 15];
			uint b = a ^ c ^ (a << 16) ^ (c << 15);
			c = m_state[(m_index + 9) & 15];
			c ^= c >> 11;
			a = m_state[m_index] = b ^ c;
			uint d = a ^ ((a << 5) & 0xDA442D24u);
			m_index = (m_index + 15) & 15;
			a = m_state[m_index];
			m_state[m_index] = a ^ b ^ d ^ (a << 2) ^ (b << 18) ^ (c << 28);
			return m_state[m_index];
		}
	}

	/// <summary>Uses a generator with the members of System.Random.</summary>
	public class CompatilizedRandom : System.Random
	{
		private readonly Well m_generator;
		private readonly object m_lock = new object();

		public CompatilizedRandom(Well generator) { m_generator = generator; }

		protected override double Sample()
		{
			lock (m_lock) return m_generator.NextUInt32() / 4294967296.0;
		}
		public override int Next() { return (int)(Sample() * int.MaxValue); }
		public override int Next(int maxValue) { return (int)(Sample() * maxValue); }
		/// <summary>
		/// When maxValue is not above minValue this returns minValue. System.Random.Next throws
		/// when minValue is greater than maxValue.
		/// </summary>
		public override int Next(int minValue, int maxValue) { return maxValue <= minValue ? minValue : minValue + (int)(Sample() * ((long)maxValue - minValue)); }
		public override double NextDouble() { return Sample(); }
	}
}

// Seeded generator: a 32-bit linear congruential step (full period: odd increment, multiplier
// 1 mod 4) with a xorshift on the output, reduced to [0, range).
public class RandomDewdney
{
	uint m_state;
	uint m_mul;
	uint m_inc;
	uint m_range;

	public void init(int _seed, uint _mul, uint _inc, int _range)
	{
		m_state = (uint)_seed;
		m_mul = (_mul << 2) | 1;
		m_inc = (_inc << 1) | 1;
		m_range = (uint)(_range > 0 ? _range : 1);
	}

	public uint rand()
	{
		m_state = m_state * m_mul + m_inc;
		uint x = m_state ^ (m_state >> 15);
		x *= 0x2C1B3C6Du;
		x ^= x >> 12;
		return x % m_range;
	}
}

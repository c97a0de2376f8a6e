/// <summary>
/// Deterministic random numbers for the game simulation: the same seed gives the same sequence on every
/// device, so battles replay the same (xorshift32).
/// </summary>
public class DERandom
{
	private const uint defaultSeed = 2463534242;
	private uint state;

	public DERandom() : this(defaultSeed)
	{
	}

	public DERandom(uint seed)
	{
		state = seed != 0 ? seed : defaultSeed;
	}

	public DERandom(int seed) : this(unchecked((uint)seed))
	{
	}

	/// <summary>
	/// The next raw value.
	/// </summary>
	public uint nextUint
	{
		get
		{
			state ^= state << 13;
			state ^= state >> 17;
			state ^= state << 5;
			return state;
		}
	}

	/// <summary>
	/// The next value in [0, int.MaxValue].
	/// </summary>
	public int nextPositiveInt
	{
		get { return (int)(nextUint >> 1); }
	}

	/// <summary>
	/// The next value in [0, 1).
	/// </summary>
	public float next
	{
		get { return (nextUint >> 8) * (1.0f / 16777216.0f); }
	}
}

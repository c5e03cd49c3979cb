// A cell of a horizontal grid: integer x and z.
public struct VectorXZ : System.IEquatable<VectorXZ>
{
	public int x;
	public int z;

	public VectorXZ(int x, int z)
	{
		this.x = x;
		this.z = z;
	}

	public static VectorXZ operator +(VectorXZ a, VectorXZ b)
	{
		return new VectorXZ(a.x + b.x, a.z + b.z);
	}

	public static VectorXZ operator -(VectorXZ a, VectorXZ b)
	{
		return new VectorXZ(a.x - b.x, a.z - b.z);
	}

	/// <summary>
	/// Scales and truncates back to whole cells, as (int) does.
	/// </summary>
	public static VectorXZ operator *(VectorXZ a, float d)
	{
		return new VectorXZ((int)(a.x * d), (int)(a.z * d));
	}

	public static bool operator ==(VectorXZ a, VectorXZ b)
	{
		return a.x == b.x && a.z == b.z;
	}

	public static bool operator !=(VectorXZ a, VectorXZ b)
	{
		return !(a == b);
	}

	public bool Equals(VectorXZ other)
	{
		return this == other;
	}

	public override bool Equals(object obj)
	{
		return obj is VectorXZ other && this == other;
	}

	public override int GetHashCode()
	{
		return x * 397 ^ z;
	}

	public override string ToString()
	{
		return "(" + x + ", " + z + ")";
	}
}

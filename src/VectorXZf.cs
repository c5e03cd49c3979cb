// A point on the horizontal plane: float x and z (wall outline points).
using UnityEngine;

public struct VectorXZf
{
	public float x;
	public float z;

	public VectorXZf(float x, float z)
	{
		this.x = x;
		this.z = z;
	}

	public VectorXZf(VectorXZf other)
	{
		x = other.x;
		z = other.z;
	}

	public static float SqrMagnitude(VectorXZf v)
	{
		return v.x * v.x + v.z * v.z;
	}

	public static VectorXZf operator +(VectorXZf a, VectorXZf b)
	{
		return new VectorXZf(a.x + b.x, a.z + b.z);
	}

	public static VectorXZf operator -(VectorXZf a, VectorXZf b)
	{
		return new VectorXZf(a.x - b.x, a.z - b.z);
	}

	public static VectorXZf operator *(VectorXZf a, float d)
	{
		return new VectorXZf(a.x * d, a.z * d);
	}

	public static VectorXZf operator /(VectorXZf a, float d)
	{
		return new VectorXZf(a.x / d, a.z / d);
	}

	/// <summary>
	/// x and z become the vector's x and y.
	/// </summary>
	public static explicit operator Vector2(VectorXZf v)
	{
		return new Vector2(v.x, v.z);
	}

	public override string ToString()
	{
		return "(" + x + ", " + z + ")";
	}
}

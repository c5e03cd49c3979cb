// A whole-number grid position (track occupation cells, A* voxels), made from a Vector3 by rounding.
using UnityEngine;

public struct Vector3Int : System.IEquatable<Vector3Int>
{
	public int x;
	public int y;
	public int z;

	public Vector3Int(int x, int y, int z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	/// <summary>
	/// Mathf.RoundToInt rounds a .5 to the even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
	/// </summary>
	public Vector3Int(Vector3 v)
	{
		x = Mathf.RoundToInt(v.x);
		y = Mathf.RoundToInt(v.y);
		z = Mathf.RoundToInt(v.z);
	}

	public Vector3 ToVector3()
	{
		return new Vector3(x, y, z);
	}

	/// <summary>
	/// Compares the whole numbers exactly; both Equals methods and GetHashCode agree with it, so
	/// the struct works as a dictionary or set key.
	/// </summary>
	public static bool operator ==(Vector3Int a, Vector3Int b)
	{
		return a.x == b.x && a.y == b.y && a.z == b.z;
	}

	public static bool operator !=(Vector3Int a, Vector3Int b)
	{
		return !(a == b);
	}

	public bool Equals(Vector3Int other)
	{
		return this == other;
	}

	public override bool Equals(object obj)
	{
		return obj is Vector3Int other && this == other;
	}

	public override int GetHashCode()
	{
		// The multiplications wrap on overflow in C#'s default unchecked context, so large
		// coordinates still give a hash.
		return (x * 397 ^ y) * 397 ^ z;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ", " + z + ")";
	}
}

using System;
using UnityEngine;

/// <summary>
/// One straight wall beside the road: the middle point, the turn about the vertical axis in
/// degrees and the length in whole units.
/// </summary>
[Serializable]
public class TrackWallData
{
	public float[] p;	// position x, y, z
	public float a;		// angle around y
	public int s;		// size

	public TrackWallData(Vector3 position, float angleY, int size)
	{
		p = position.ToFloatArray();
		a = angleY;
		s = size;
	}

	public Vector3 Position { get { return p.FloatArrayToVector3(); } }

	public float Angle { get { return a; } }
}

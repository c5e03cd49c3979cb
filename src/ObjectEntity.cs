/*
 * Serializable record of one placed track object: an id plus position and rotation stored as
 * comma-separated strings. Position parses p once into a cached float array, and its setter writes
 * both the cache and the string. Rotation parses r into Euler angles on every read, and its setter
 * stores only the string.
 */
using System;
using System.Globalization;

[Serializable]
public class ObjectEntity
{
	public int id;
	public string p;	//position string
	public string r;	//rotation string

	private float[] pos;

	#region Position
	public float[] Position
	{
		get 
		{
			// Parsed only while pos is null; later reads return the cached array.
			if (pos == null)
			{
				var rawData = p.Split(',');
				pos = new float[3];
				for (var i = 0; i < pos.Length; i++)
				{
					var parsedFloat = 0f;
					// Invariant culture makes "." the decimal separator on every system. A part
					// that fails to parse stays 0, and p must hold at least three parts.
					if (float.TryParse(rawData[i], NumberStyles.Float, CultureInfo.InvariantCulture, out parsedFloat))
						pos[i] = parsedFloat;
				}
			}
			return pos;
		}
		set 
		{
			pos = value;
			p = string.Format("{0},{1},{2}",
				MathUtils.FloatToString(pos[0]),
				MathUtils.FloatToString(pos[1]),
				MathUtils.FloatToString(pos[2]));
		}
	}
	#endregion

	#region Rotation
	public UnityEngine.Quaternion Rotation
	{
		get 
		{
			// A missing or empty rotation means no rotation.
			if (string.IsNullOrEmpty(r))
				return UnityEngine.Quaternion.identity;

			var rawData = r.Split(',');
			float[] rot = new float[3];
			for (var i = 0; i < rot.Length; i++)
			{
				var parsedFloat = 0f;
				if (float.TryParse(rawData[i], NumberStyles.Float, CultureInfo.InvariantCulture, out parsedFloat))
					rot[i] = parsedFloat;
			}
			// The three values are Euler degrees; for example "0,90,0" gives a quarter turn about
			// Y.
			return UnityEngine.Quaternion.Euler(rot.FloatArrayToVector3());
		}
		set 
		{
			float[] vector = value.eulerAngles.ToFloatArray();
			r = string.Format("{0},{1},{2}",
			                  MathUtils.FloatToString(vector[0]),
			                  MathUtils.FloatToString(vector[1]),
			                  MathUtils.FloatToString(vector[2]));
		}
	}
	#endregion
}

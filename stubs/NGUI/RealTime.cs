// Stand-in for NGUI's RealTime: time that ignores the time scale, read from the player loop's Time.
using UnityEngine;

public class RealTime : MonoBehaviour
{
	public static float time
	{
		get { return Time.unscaledTime; }
	}

	public static float deltaTime
	{
		get { return Time.unscaledDeltaTime; }
	}
}

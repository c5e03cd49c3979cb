/*
 * Keeps a smoothed frame time and builds a text style and strip whose height comes from the screen
 * height.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
	float deltaTime = 0.0f;

	public static int fps;
	GUIStyle style;
	Rect rect;
	float msec;
	string text;
	public static bool ShowDisplay = true;
	// Use this for initialization
	void Start ()
	{
		SetGuiConfigs();
	}
	
	// Update is called once per frame
	void Update ()
	{		
		// Moving average: each frame shifts the estimate 10% toward the latest unscaled delta, so
		// time scale has no effect.
		deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
	}

	void SetGuiConfigs()
	{
		int w = Screen.width;
		int h = Screen.height;
		
		style = new GUIStyle ();
		
		rect = new Rect (0, 0, w, h * 2 / 100);
		style.alignment = TextAnchor.UpperLeft;
		// Integer math, so a 1000-pixel-high screen gives a 20-pixel font.
		style.fontSize = h * 2 / 100;
		style.normal.textColor = new Color (0.0f, 0.0f, 0.5f, 1.0f);
	}
}

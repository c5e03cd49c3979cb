// Stand-in for NGUI's UIRoot: works out the virtual UI height from the screen and scales itself to it.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		Flexible,
		Constrained,
		ConstrainedOnMobiles,
	}

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualWidth = 1280;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;
	public bool fitWidth = false;
	public bool fitHeight = true;

	Scaling activeScaling
	{
		// ConstrainedOnMobiles always counts as Constrained here. NGUI does that only in the
		// editor and on mobile platforms and uses Flexible on other platforms.
		get { return scalingStyle == Scaling.ConstrainedOnMobiles ? Scaling.Constrained : scalingStyle; }
	}

	public int activeHeight
	{
		get
		{
			float sw = Mathf.Max(1, Screen.width);
			float sh = Mathf.Max(1, Screen.height);
			float aspect = sw / sh;
			if (activeScaling == Scaling.Flexible)
			{
				return Mathf.RoundToInt(Mathf.Clamp(sh, minimumHeight, maximumHeight));
			}
			float initialAspect = (float)manualWidth / manualHeight;
			if (fitWidth && fitHeight)
				return initialAspect > aspect ? Mathf.RoundToInt(manualWidth / aspect) : manualHeight;
			if (fitWidth) return Mathf.RoundToInt(manualWidth / aspect);
			if (fitHeight) return manualHeight;
			return initialAspect < aspect ? Mathf.RoundToInt(manualWidth / aspect) : manualHeight;
		}
	}

	public float pixelSizeAdjustment
	{
		get { return GetPixelSizeAdjustment(Screen.height); }
	}

	public float GetPixelSizeAdjustment(int height)
	{
		height = Mathf.Max(2, height);
		if (activeScaling == Scaling.Constrained) return (float)activeHeight / height;
		if (height < minimumHeight) return (float)minimumHeight / height;
		if (height > maximumHeight) return (float)maximumHeight / height;
		return 1f;
	}

	void Start()
	{
		UpdateScale();
	}

	void Update()
	{
		UpdateScale();
	}

	// One unit of the camera's orthographic height (2) spans activeHeight virtual pixels.
	public void UpdateScale()
	{
		int h = activeHeight;
		if (h <= 0) return;
		float size = 2f / h;
		Vector3 ls = transform.localScale;
		if (ls.x != size || ls.y != size || ls.z != size) transform.localScale = new Vector3(size, size, size);
	}
}

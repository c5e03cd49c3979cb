/*
 * Scales this transform uniformly on Awake by a zoom interpolated from the screen aspect, between
 * a default ratio and a lower or higher reference ratio.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AspectRatioAdjustScale : MonoBehaviour 
{
	public float defaultAspectRatio = 16f/9f;
	public float defaultZoom = 1f;
	
	public float lowerAspectRatio = 4f/3f;//40:30
	public float lowerZoom = 1.25f;
	              
	public float higherAspectRatio = 2436f/1125f;
	public float higherZoom = 0.75f;

	            
	public void AdjustScale()
	{
		float currentAspect = (float)Screen.width/(float)Screen.height;
		
		float zoom = defaultZoom;
		
		if(currentAspect < defaultAspectRatio)
		{
			// For example, with a default of 16:9 at zoom 1 and 4:3 at zoom 1.25, an aspect of 1.5
			// gives t = 0.625 and a zoom of about 1.16. Lerp clamps t, so narrower screens stay at
			// 1.25.
			zoom = Mathf.Lerp(defaultZoom,lowerZoom,(defaultAspectRatio - currentAspect)/(defaultAspectRatio - lowerAspectRatio));
		}
		else if(currentAspect > defaultAspectRatio)
		{
			zoom = Mathf.Lerp(defaultZoom,higherZoom,(currentAspect - defaultAspectRatio)/(higherAspectRatio - defaultAspectRatio));
		}
		
		transform.localScale = Vector3.one * zoom;
	}
	
	void Awake()
	{
		AdjustScale ();
	}
	
}

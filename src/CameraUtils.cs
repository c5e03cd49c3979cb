// Camera-wide settings of a track: view distance (the main camera's far plane), the skin's fog, and the skybox following the editor camera.
using UnityEngine;

public static class CameraUtils
{
	private static float m_defaultViewDistance = -1f;

	/// <summary>
	/// Sets the main camera's far plane to a fraction of its default (the far plane it had when first set).
	/// </summary>
	public static void SetViewDistance(float fraction)
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			return;
		}
		if (m_defaultViewDistance < 0f)
		{
			m_defaultViewDistance = camera.farClipPlane;
		}
		camera.farClipPlane = m_defaultViewDistance * fraction;
	}

	public static void ApplyDefaultViewDistance()
	{
		SetViewDistance(1f);
	}

	public static void SetFog(FogSettings fogSettings)
	{
		if (fogSettings == null)
		{
			RenderSettings.fog = false;
			return;
		}
		RenderSettings.fog = true;
		RenderSettings.fogColor = fogSettings.color;
		RenderSettings.fogStartDistance = fogSettings.start;
		RenderSettings.fogEndDistance = fogSettings.end;
	}

	/// <summary>
	/// Keeps the track's skybox and world background centred on the camera, so they look infinitely far.
	/// </summary>
	public static void UpdateSkyboxWorldBackgroundPosition(Vector3 cameraPosition)
	{
		TrackBehaviour track = TrackBehaviour.instance;
		if (track == null)
		{
			return;
		}
		if (track.skybox != null)
		{
			track.skybox.transform.position = cameraPosition;
		}
		if (track.worldBackground != null)
		{
			track.worldBackground.transform.position = new Vector3(cameraPosition.x, track.worldBackground.transform.position.y, cameraPosition.z);
		}
	}
}

/*
 * Turns screen pixels into physical size for UI scaling. A DPI, read from Android display metrics
 * or else a fixed fallback, converts Screen.height into inches. scale is the ratio of a configured
 * reference height to that measured height. Awake sets the static instance, with a scene search as
 * a lazy fallback, and the camera and UIRoot are also found lazily on first use.
 */
using UnityEngine;

public class UIDPISettings : KartMonoBehaviour
{
	private static UIDPISettings m_instace;

    private Camera m_camera;
    private UIRoot m_uiRoot;

    /// <summary>
    /// Reference screen height in inches, the numerator of scale.
    /// </summary>
    public float m_defaultHeight = 2.6932669f;

    public static UIDPISettings instance
	{
		get
		{
			if (m_instace == null)
				m_instace = FindObjectOfType<UIDPISettings>();
			return m_instace;	
		}
	}

    public Camera camera
    {
        get
        {
            if (m_camera == null)
                m_camera = GetCamera();
            return m_camera;
        }
        set
        {
            m_camera = value;
        }
    }

    public UIRoot uiRoot
    {
        get
        {
            if (m_uiRoot == null)
                m_uiRoot = NGUITools.FindInParents<UIRoot>(gameObject);
            return m_uiRoot;
        }
        set
        {
            m_uiRoot = value;
        }
    }

    public float aspect
    {
        get
        {
            return camera == null ? 0 : camera.aspect;
        }
    }

    public Vector2 pixelSize
    {
        get
        {
            return new Vector2(Screen.width, Screen.height);
        }
    }

    public float physicalHeight
    {
        get
        {
            return GetScreenHeightInInches();
        }
    }

    public float physicalDPI
    {
        get
        {
            return GetDPI();
        }
    }

    public float scale
    {
        get
        {
        	// A screen exactly m_defaultHeight inches tall gives 1; a screen twice that height
        	// gives 0.5.
        	return m_defaultHeight / physicalHeight;
        }
    }

    private void Awake() 
    {
    	m_instace = this;	
    }

    public static float GetScreenHeightInInches()
    {
        float dpi = GetDPI();

        return Screen.height / dpi;
    }

    public static Camera GetCamera()
    {
        // Falls back from the NGUI main camera to the current one, then the current UICamera's
        // camera, then Camera.main; the result may still be null.
        Camera camera = UICamera.mainCamera;
        if (camera == null) camera = UICamera.currentCamera;
        if (camera == null && UICamera.current != null) camera = UICamera.current.cachedCamera;
        if (camera == null) camera = Camera.main;

        return camera;
    }

    private static float m_lastScreenHeight = -1f;
    private static float m_lastScreenDPI = -1f;
	
    private static float GetDPI()
    {
        // The DPI is cached per screen height and read again only when Screen.height changes.
        if (Screen.height == m_lastScreenHeight) return m_lastScreenDPI;

        m_lastScreenHeight = Screen.height;
        
        m_lastScreenDPI = Application.platform == RuntimePlatform.Android ? GetDPIAndroid() : 0f;

		// Non-Android platforms, and Android readings that come back zero or negative, all use
		// 401.
		if (m_lastScreenDPI <= 0f)
			m_lastScreenDPI = 401f;

        return m_lastScreenDPI;
    }

    private static float GetDPIAndroid()
    {
        var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        var metrics = new AndroidJavaObject("android.util.DisplayMetrics");
        activity.Call<AndroidJavaObject>("getWindowManager")
            .Call<AndroidJavaObject>("getDefaultDisplay")
            .Call("getMetrics", metrics);
        // Averages the horizontal and vertical densities, so 400 and 410 give 405.
        return (metrics.Get<float>("xdpi") + metrics.Get<float>("ydpi")) * 0.5f;
    }
}

using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode()]
public class AdjustFOV : MonoBehaviour {
    public bool m_executeInEditor = false;

    private Camera m_curCamera;
    public float m_defaultVerticalFOV = 45f;
    public float m_defaultAspectRatio = 1.7778f;

	void Awake ()
    {
        m_curCamera = GetComponent<Camera>();
        if (m_curCamera == null)
        {
            Debug.LogError("Camera is null!!!");
            return;
        }

        m_curCamera.fieldOfView = GetFOVDegrees();
    }

    private float GetFOVDegrees()
    {
        float aspectRatio = (float)Screen.width / (float)Screen.height;
        float hFOV = 2f * Mathf.Atan(Mathf.Tan(m_defaultVerticalFOV * 0.5f * Mathf.Deg2Rad) * m_defaultAspectRatio);
        float vFOV = 2f * Mathf.Atan(Mathf.Tan(hFOV * 0.5f) / aspectRatio);

        return vFOV * Mathf.Rad2Deg;
    }

	void Update ()
    {
	    
	}
}

/*
 * Scales this object uniformly by its own factor times the shared DPI scale, in the editor as well
 * as at run time.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIAdjustToDPI : KartMonoBehaviour
{
    public UIDPISettings m_settings = null;
    public float m_scaleFactor = 1f;

    private void Start()
    {
        Adjust();
        m_settings = UIDPISettings.instance;
    }

    private void OnEnable()
    {
        Adjust();
        m_settings = UIDPISettings.instance;
    }

    [ContextMenu("Adjust DPI Now")]
    public void Adjust()
    {
        // For example, a factor of 1.5 with a DPI scale of 2 gives a local scale of 3 on each
        // axis.
        transform.localScale = Vector3.one * m_scaleFactor * UIDPISettings.instance.scale;
    }
}

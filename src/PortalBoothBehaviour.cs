/*
 * Exposes a kart position helper and, on Start, caches the booth's AnimObjectMaterials component.
 */
using UnityEngine;

public class PortalBoothBehaviour : MonoBehaviour {

    public Transform m_kartPositionHelper;

    private AnimObjectMaterials m_uvAnimation;

    private void Start() {
        m_uvAnimation = GetComponent<AnimObjectMaterials>();

    }
}

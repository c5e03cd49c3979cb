/*
 * Every VERIFY_RATE seconds while enabled, casts a ray along the main camera's forward direction
 * and hides meshGo when the ray test reports this object's collider, showing it otherwise.
 */
using UnityEngine;

class LimitBehaviour : KartMonoBehaviour
{
    const float VERIFY_RATE = 0.25f;

    public GameObject meshGo;

    public Collider collider;

    private void OnEnable()
    {
        InvokeRepeating(Verify, VERIFY_RATE, VERIFY_RATE);
    }

    private void OnDisable()
    {
        // Stops the repeating call so that re-enabling does not schedule a second one.
        CancelInvoke();
    }

    void Verify()
    {
        var cam = Camera.main;
        if (cam == null || meshGo == null)
        {
            return;
        }

        RaycastHit hit;
        // The ray starts 2 units behind the camera; with a local z of -10 the length is 21, ending
        // 19 units in front of the camera.
        var origin = cam.transform.position - cam.transform.forward * 2;
        var distance = -cam.transform.localPosition.z * 2.1f;

        if (OnWheelsPhysics.Raycast(origin
            , cam.transform.forward
            , out hit
            , distance
            , LayerManager.TrackEditorMask)
            )
        {
            meshGo.SetActive(this.collider != hit.collider);
        }
        else
        {
            meshGo.SetActive(true);
        }
    }
}

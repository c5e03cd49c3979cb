/*
 * Marks a track's end portal. Awake hooks the trigger events of the first collider found in its
 * children. When a kart's collider enters and that kart's totalProgress is above 0.9, the game
 * mode is told the kart reached the end.
 */
using UnityEngine;

internal class PortalBehaviour : KartMonoBehaviour
{
    void Awake()
    {
        Collider col = gameObject.GetComponentInChildren<Collider>();
        var events = col.gameObject.AddComponent<CollisionEventsToEvents>();
        events.OnTriggerEnterEvent += OnTriggerEnterEvent;
    }

    private void OnTriggerEnterEvent(GameObject thisGo, Collider other)
    {
        KartBehaviour kart = other.GetComponentInParent<KartBehaviour>();
        if (kart != null)
        {
            // Entries at or below 0.9 progress are ignored, so touching the portal early does
            // nothing.
            if (kart.entity.totalProgress > 0.9f)
            {
                GameModeBase.Instance.OnKartEndingReachPortal(kart);
            }
        }
    }
}

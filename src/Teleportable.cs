/*
 * Base class for kart components that PortalStarlit informs, with their position and rotation from
 * before the jump, after a portal moves them.
 */
using UnityEngine;

public abstract class Teleportable : KartMonoBehaviour
{
	internal abstract void OnTeleported(PortalStarlit portal, Vector3 oldPosition, Quaternion oldRotation);
}

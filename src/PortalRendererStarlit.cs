/*
 * Forwards PortalStarlit portals to the base PortalRenderer's visibility handling; PortalStarlit
 * adds this component to a rendering camera when the camera lacks it.
 */
using UnityEngine;
using ZenFulcrum.Portal;

internal class PortalRendererStarlit : PortalRenderer
{
	public void PortalIsVisible(PortalStarlit portal)
	{
		base.PortalIsVisible(portal);
	}
}

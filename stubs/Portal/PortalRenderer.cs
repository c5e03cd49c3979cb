// Stand-in for the ZenFulcrum Portal plug-in's PortalRenderer: a blank camera part; visible portals draw nothing.
using UnityEngine;

namespace ZenFulcrum.Portal
{
	public class PortalRenderer : MonoBehaviour
	{
		public void PortalIsVisible(Portal portal)
		{
		}
	}
}

// Stand-in for the ZenFulcrum Portal plug-in's Portal: a blank renderer part that keeps its values, teleports nothing.
using UnityEngine;

namespace ZenFulcrum.Portal
{
	public enum TextureSize
	{
		x3,
		x6,
		x12,
	}

	[System.Serializable]
	public class PortalRenderOptions
	{
		public TextureSize textureSize = TextureSize.x3;
	}

	public class Portal : MonoBehaviour
	{
		public Portal destination;

		public PortalRenderOptions renderOptions = new PortalRenderOptions();

		public void Update()
		{
		}

		public void OnTriggerEnter(Collider otherCollider)
		{
		}

		public void OnTriggerStay(Collider otherCollider)
		{
		}

		public void OnTriggerExit(Collider otherCollider)
		{
		}
	}
}

/*
 * Portal that trades its live view for a faded placeholder, taken from its first child, as the
 * main camera moves away, and that reports the karts it moves. Each Update measures the distance
 * to the main camera, picks which renderers show and sets the placeholder's alpha.
 * OnWillRenderObject uses that distance to choose a texture size and registers the portal with the
 * rendering camera's PortalRendererStarlit. OnTriggerStay wraps the base teleport and calls
 * OnTeleported when a Teleportable jumped more than 10 units. DesactiveMeshes hides both renderers
 * for half a second.
 */
using UnityEngine;
using ZenFulcrum.Portal;

[ExecuteInEditMode]
[RequireComponent(typeof(Renderer))]
internal class PortalStarlit : Portal
{
	public Material portalPlaceholderMaterial;

	internal bool isDesactivedForCamera { get; private set; }

	private const float NO_RENDER_DISTANCE = 50f;

	private const float VERY_LOW_RESOLUTION = 30f;

	private const float LOW_RESOLUTION = 15f;

	private float distance;

	private Renderer renderer;

	private Renderer placeHolder;

	/// <summary>
	/// Awake sets this only after its SetStarlitPortal call, so that first call skips copying the
	/// placeholder material; later calls from Update make the copy.
	/// </summary>
	private bool isPlayingOrWillChangePlaymode;

	private void Awake()
	{
		SetStarlitPortal();
		isPlayingOrWillChangePlaymode = true;
	}

	private void SetStarlitPortal()
	{
		distance = float.PositiveInfinity;
		renderer = gameObject.GetComponent<Renderer>();
		// The portal's first child must exist and carry a Renderer, or this line fails.
		placeHolder = base.transform.GetChild(0).gameObject.GetComponent<Renderer>();
		if (isPlayingOrWillChangePlaymode)
		{
			placeHolder.material = new Material(portalPlaceholderMaterial);
		}
	}

	public void Update()
	{
		base.Update();
		if (renderer == null || placeHolder == null)
		{
			SetStarlitPortal();
		}
		distance = Vector3.Distance(base.transform.position, Camera.main.transform.position);
		if (isPlayingOrWillChangePlaymode)
		{
			// The two ranges overlap: at 40 both renderers show, at 20 only the live view shows,
			// and at 60 only the placeholder shows.
			placeHolder.enabled = (distance > 30f);
			renderer.enabled = (distance <= 50f);
			BlendTexture();
		}
		else
		{
			placeHolder.enabled = false;
			renderer.enabled = true;
		}
		// The hide requested by DesactiveMeshes is applied whether or not Camera.current is set.
		if (Camera.current == null && !isDesactivedForCamera)
		{
			return;
		}
		if (isDesactivedForCamera)
		{
			renderer.enabled = (placeHolder.enabled = false);
			return;
		}
	}

	public void OnWillRenderObject()
	{
		if (isPlayingOrWillChangePlaymode)
		{
			// Past 50 the method returns before registering with a renderer, so no portal view is
			// requested.
			if (distance > 50f)
			{
				return;
			}
			if (distance > 30f)
			{
				renderOptions.textureSize = TextureSize.x12;
			}
			else if (distance > 15f)
			{
				renderOptions.textureSize = TextureSize.x6;
			}
			else
			{
				renderOptions.textureSize = TextureSize.x3;
			}
		}
		// The renderer component is created on demand for each camera that draws the portal.
		PortalRendererStarlit portalRendererStarlit = Camera.current.GetComponent<PortalRendererStarlit>();
		if (!portalRendererStarlit)
		{
			portalRendererStarlit = Camera.current.gameObject.AddComponent<PortalRendererStarlit>();
		}
		portalRendererStarlit.PortalIsVisible(this);
	}

	internal void BlendTexture()
	{
		if (distance < 15f || distance > 50f)
		{
			return;
		}
		// InverseLerp clamps, so alpha is 0 up to 30 and 1 at 50, and a distance of 40 gives 0.5.
		float t = Mathf.InverseLerp(30f, 50f, distance);
		placeHolder.material.color = new Color(placeHolder.material.color.r, placeHolder.material.color.g, placeHolder.material.color.b, t);
	}

	public new void OnTriggerEnter(Collider otherCollider)
	{
		base.OnTriggerEnter(otherCollider);
	}

	public new void OnTriggerStay(Collider otherCollider)
	{
		// The position and rotation are captured before the base handler runs, so the jump can be
		// measured afterwards.
		Vector3 a = Vector3.zero;
		Quaternion identity = Quaternion.identity;
		Teleportable componentInParent = otherCollider.GetComponentInParent<Teleportable>();
		if (componentInParent != null)
		{
			a = componentInParent.transform.position;
			identity = componentInParent.transform.rotation;
		}
		base.OnTriggerStay(otherCollider);
		// A move of more than 10 units within one base call is taken as a teleport.
		if (componentInParent != null && Vector3.Distance(a, componentInParent.transform.position) > 10f)
		{
			componentInParent.OnTeleported(this, a, identity);
		}
	}

	public new void OnTriggerExit(Collider otherCollider)
	{
		base.OnTriggerExit(otherCollider);
	}

	internal void DesactiveMeshes()
	{
		isDesactivedForCamera = true;
		// Invoke is by method name; each call schedules its own ActiveMeshes.
		Invoke("ActiveMeshes", 0.5f);
	}

	private void ActiveMeshes()
	{
		isDesactivedForCamera = false;
	}
}

/*
 * Makes a blurred shadow for one kart. A camera on this object renders the target from above into
 * a 256 by 256 render texture, a Blur effect softens the image, and a Projector casts that texture
 * down onto chosen layers. Init must run before any intensity call, because it creates the
 * texture, camera and projector. Around each render the target is moved to the shadow layer and
 * made fully opaque, then restored. Once the texture's centre pixel holds anything, the camera and
 * blur are switched off and the projector keeps the last image.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityStandardAssets.ImageEffects;

public class ShadowController : MonoBehaviour {
	/// <summary>
	/// Init multiplies this by the kart bounds magnitude and by 1.3 to get the orthographic size,
	/// so a magnitude of 2 gives a size of 1.3.
	/// </summary>
	private const float SHADOW_KART_SIZE_DIMENSION = 0.5f;

    #region variables
    public  ShadowControllerProjection projection;

    private float size;

    public int depth;

    public Material projectorMaterial;

    public Vector3 shadowLocalPosition;

    public ShadowControllerMask projectorMask;

    public Shader blurShader;

    private Transform shadowTarget;
    /// <summary>
    /// Layer the target had before OnPreCull moved it; OnPostRender puts it back.
    /// </summary>
    private int shadowTargetOriginalLayer;

    UnityStandardAssets.ImageEffects.Blur blur; //blur effect at camera

    /// <summary>
    /// Shader property IDs cached in Awake and used by SetShadowIntensity.
    /// </summary>
    private int intensityId;
    private int projectorDirId;

    /// <summary>
    /// Material copy made by Init for this kart's projector.
    /// </summary>
    private Material projectorMaterialCopy;

    #endregion

    internal Camera shadowCamera {
        get;private set;
    }
    internal Projector shadowProjector {
        get;private set;
    }
    internal RenderTexture renderTex {
        get;private set;
    }

    private void Awake()
    {
        intensityId = Shader.PropertyToID("_Intensity");
        projectorDirId = Shader.PropertyToID("_ProjectorDir");
    }

    private void OnDestroy()
    {
        ReleaseCopies();
    }

    // Frees this kart's render texture and projector material copy
    private void ReleaseCopies()
    {
        if (renderTex != null)
        {
            renderTex.Release();
            Destroy(renderTex);
        }
        if (projectorMaterialCopy != null)
            Destroy(projectorMaterialCopy);
    }

    #region Start & Update
    void Update () {
        // When the debug flag is set, the component removes itself and no further shadow updates
        // happen.
        if (TrackBuildBehaviourDebugger.HideKartParts)
        {
            GameObject.Destroy(this);
            return;
        }

        TryTurnCameraOff();
    }

	/// <summary>
	/// While the camera is on, each frame copies the render texture to the CPU. A centre pixel with
	/// non-zero alpha means the kart was drawn, so ApplyTexture stops further renders. The
	/// temporary copy is destroyed either way.
	/// </summary>
	void TryTurnCameraOff()
	{
		if (!shadowCamera || !shadowCamera.enabled)
		{
			return;
		}

		var render = GetRTPixels(renderTex);
		if (render.GetPixel(render.width / 2, render.height / 2).a != 0f)
		{
			ApplyTexture(render);
		}
		Destroy(render);
	}

	#endregion

	#region ApplyTexture

	void ApplyTexture(Texture2D tex2D){
		shadowCamera.enabled = false;
		if(blur != null){
			blur.enabled = false;
		}
	}

	/// <summary>
	/// Makes the render texture active so ReadPixels reads from it, then restores the previously
	/// active texture. The caller owns the returned Texture2D and must destroy it.
	/// </summary>
	Texture2D GetRTPixels(RenderTexture rt) {
		RenderTexture currentActiveRT = RenderTexture.active;
		RenderTexture.active = rt;
		Texture2D tex = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);
		tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
		RenderTexture.active = currentActiveRT;
		tex.Apply();
		return tex;
	}

	#endregion

	#region SetCamera

	void SetCamera()
	{
		// Any existing Camera is destroyed first, so a repeated Init starts from a fresh camera.
		shadowCamera = gameObject.GetComponent<Camera>();
		if (shadowCamera)
			DestroyImmediate(shadowCamera);
		shadowCamera = gameObject.AddComponent<Camera>();
		SetBlur(); //set blur effect at camera

		shadowCamera.transform.parent = transform;
		// The camera is on this object, so these lines move and pitch the object itself, 90
		// degrees to look straight down. The Projector added in Init shares this transform and
		// casts in the same direction.
		shadowCamera.transform.localPosition = new Vector3(0, 1, 0);
		shadowCamera.cullingMask = LayerManager.ShadowLayerMask;
		shadowCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
		shadowCamera.orthographic = projection == ShadowControllerProjection.orthographic ? true : false;
		shadowCamera.orthographicSize = size;
		shadowCamera.depth = depth;

		shadowCamera.targetTexture = renderTex;

		shadowCamera.clearFlags = CameraClearFlags.SolidColor;
		// Clearing to fully transparent black leaves alpha at zero wherever nothing was drawn,
		// which TryTurnCameraOff relies on.
		shadowCamera.backgroundColor = new Color(0, 0, 0, 0);
	}
    void SetBlur()
    {
        // The blur is added only once; later SetCamera calls keep it.
        if (blur != null) return;
        
        blur = gameObject.AddComponent<UnityStandardAssets.ImageEffects.Blur>(); //add blur effect at camera
        blur.iterations = 3; //set blur properties
        blur.blurSpread = 0.5f;
        blur.blurShader = blurShader;
    }

    #endregion

    #region SetProjector
    public void Init(float kartBoundsMagnitude)
    {
        //create the render texture and cam
        ReleaseCopies();
        renderTex = new RenderTexture(256, 256, 16, RenderTextureFormat.ARGB32);
        renderTex.Create();
        size = kartBoundsMagnitude * SHADOW_KART_SIZE_DIMENSION * 1.3f;
        SetCamera();
        if (shadowTarget != null)
        {
            // If a target was set before Init, the camera still renders the shadow layer mask,
            // where OnPreCull places the target.
            shadowCamera.cullingMask = LayerManager.ShadowLayerMask;
        }

        shadowProjector = gameObject.GetComponent<Projector>();
        if (shadowProjector)
            DestroyImmediate(shadowProjector);
        shadowProjector = gameObject.AddComponent<Projector>();

        if (!projectorMaterial)
        {
            projectorMaterial = (Material)Resources.Load("ShadowProjectorRuntime", typeof(Material));
        }

        // The material is copied, so assigning this kart's _ShadowTex leaves the shared asset and
        // other karts' shadows unchanged.
        Material tempMaterial = new Material(projectorMaterial);
        projectorMaterialCopy = tempMaterial;
        shadowProjector.material = tempMaterial;
        shadowProjector.material.SetTexture("_ShadowTex", renderTex);
        shadowProjector.orthographic = shadowCamera.orthographic;
        shadowProjector.orthographicSize = shadowCamera.orthographicSize;
        shadowProjector.nearClipPlane = 0.1f;
        // The projection reaches only 2 units from the object, which limits where the shadow can
        // land.
        shadowProjector.farClipPlane = 2f;

        switch (projectorMask){
            case ShadowControllerMask.groundAndTrack:
                // ignoreLayers lists the layers to skip, so every bit is set except Ground, Track
                // and RaceableObject, and the shadow lands only on those layers.
                shadowProjector.ignoreLayers = (int)(0xFFFFFFFF & ~(1 << LayerManager.Ground | 1 << LayerManager.Track | 1 << LayerManager.RaceableObject));
                break;
            case ShadowControllerMask.UI:
                shadowProjector.ignoreLayers = (int)(0xFFFFFFFF & ~(1 << LayerManager.Ground));
                break;
            default: //everything
                shadowProjector.ignoreLayers = 0;
                break;
        }

		shadowProjector.enabled = false;
		shadowProjector.enabled = true;
	}

	#endregion
	#region SetMaterial

	public void SetShadowTarget(Transform shadowTarget)
	{
		this.shadowTarget = shadowTarget;
	}

	public void SetShadowDistance(float distanceToTrack, float alpha = 1f)
	{
		// InverseLerp from ShadowDistanceMax down to 0 gives 1 at contact and 0 at or beyond the
		// maximum. With a maximum of 4 and a distance of 1, the factor is 0.75; it is then scaled
		// by ShadowIntensityMax and by alpha.
		float value = Mathf.InverseLerp(PrefabManager.PrefabEntity.visualConfigGlobal.ShadowDistanceMax, 0f, distanceToTrack);
        float intensity = value * PrefabManager.PrefabEntity.visualConfigGlobal.ShadowIntensityMax;
		SetShadowIntensity(intensity * alpha);
	}

	internal void SetShadowForGarage(float kartBoundsMagnitude, Transform kartBodyContainer)
	{
		// The mask is set before Init so the projector lands only on Ground. The target is set
		// after Init, so the camera keeps the shadow layer mask.
		projectorMask = ShadowControllerMask.UI;
		Init(kartBoundsMagnitude);
		SetShadowTarget(kartBodyContainer);
		SetShadowIntensity(0.7f);
	}

	private void SetShadowIntensity(float intensity)
	{
		shadowProjector.material.SetFloat(intensityId, intensity);
		shadowProjector.material.SetVector(projectorDirId, shadowProjector.transform.forward);

		// At 0.01 or less the whole object is deactivated, which stops its Update and its
		// rendering. A later call with a higher intensity activates it again.
		gameObject.SetActive(intensity > 0.01f);
	}
	#endregion

	float tempAlpha;
	/// <summary>
	/// Runs for the camera on this object before it culls. Moving the target to the shadow layer
	/// lets the culling mask see it, and a ghost kart is forced to full alpha; its previous alpha
	/// is saved in tempAlpha.
	/// </summary>
	void OnPreCull()
	{
		if (shadowTarget)
		{
			var ghostKart = shadowTarget.gameObject.GetComponent<KartGhostVisualController>();
			if (ghostKart != null)
			{
				tempAlpha = ghostKart.alpha;
				ghostKart.SetVisualAlpha(1f);
			}

			shadowTargetOriginalLayer = shadowTarget.gameObject.layer;
			g_Misc.SetLayer(shadowTarget.transform, LayerManager.ShadowLayer);
		}
	}
	/// <summary>
	/// Runs after the render and undoes OnPreCull, restoring the ghost alpha and the saved layer.
	/// </summary>
	void OnPostRender()
	{
		if (shadowTarget)
		{
			var ghostKart = shadowTarget.gameObject.GetComponent<KartGhostVisualController>();
            if (ghostKart != null)
			{
				ghostKart.SetVisualAlpha(tempAlpha);
			}

			g_Misc.SetLayer(shadowTarget.transform, shadowTargetOriginalLayer);
		}
	}

}

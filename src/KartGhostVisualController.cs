/*
 * Shows another kart as a ghost. When it is near the player's kart, it switches to transparent
 * ghost shaders and fades out; when it is far from the camera, its effects are hidden. Init builds
 * two material arrays for each enabled renderer: copies of the originals, and ghost variants whose
 * shader is found by adding " GHOST" to the shader name. Update swaps between the arrays only when
 * the ghost state changes, then sets the alpha from a curve over distance. The stored alpha, not
 * the material colour, feeds the shadow.
 */
using System.Collections.Generic;
using UnityEngine;

public class KartGhostVisualController : KartVisualController
{
	/// <summary>
	/// Is 1 when not ghosting. When ghosting, it holds the curve value before the
	/// minimum-transparency floor is applied.
	/// </summary>
	internal float alpha {get; private set;}
	bool isUsingGhostShaders = false;

    List<ShaderChangeObj> visualRenderers;
    List<Material> instancedMaterials;
	
	public override void Init(KartBehaviour kart, Transform kartVisual, KartPhysics myKartInput, ShadowController kartShadow, KartEffectController kartEffects)
	{
		base.Init(kart, kartVisual, myKartInput, kartShadow, kartEffects);

        visualRenderers = new List<ShaderChangeObj>();
        instancedMaterials = new List<Material>();

        // Only the renderers under the first child are used. Inactive objects are excluded here,
        // and disabled renderers are skipped below.
        Renderer[] visualRenderer = kartVisual.GetChild(0).GetComponentsInChildren<Renderer>(false);
        for (int i = 0; i < visualRenderer.Length; ++i)
        {
            if (!visualRenderer[i].enabled)
            {
                continue;
            }

            Material[] ghostMat = new Material[visualRenderer[i].materials.Length];
            Material[] originalMat = new Material[visualRenderer[i].materials.Length];

            for (int j = 0; j < visualRenderer[i].materials.Length; ++j)
            {
                Shader s = Shader.Find(visualRenderer[i].materials[j].shader.name + " GHOST");

                // When no ghost shader exists, the ghost material is a plain copy with the
                // original shader and render queue, so only its alpha changes.
                if (s != null)
                {
                    ghostMat[j] = new Material(visualRenderer[i].materials[j]);
                    ghostMat[j].shader = s;
                    // Puts the ghost material in the transparent queue so it draws after opaque
                    // geometry.
                    ghostMat[j].renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                }
                else
                {
                    Debug.LogError(visualRenderer[i].transform.name + ": Could not find ghost shader with name: " + visualRenderer[i].materials[j].shader.name + " GHOST!");
                    ghostMat[j] = new Material(visualRenderer[i].materials[j]);
                }

                originalMat[j] = new Material(visualRenderer[i].materials[j]);
            }
            // Kept so that OnDestroy can destroy these materials along with the copies.
            instancedMaterials.AddRange(visualRenderer[i].sharedMaterials);

            ShaderChangeObj obj = new ShaderChangeObj();
            obj.originalMaterials = originalMat;
            obj.ghostMaterials = ghostMat;
            obj.tgtRenderer = visualRenderer[i];

            visualRenderers.Add(obj);
        }
	}

    private void ChangeVisualShaders(bool useGhostShader)
    {
        for (int i = 0; i < visualRenderers.Count; ++i)
        {
            if (visualRenderers[i].tgtRenderer == null)
            {
                continue;
            }
            if (useGhostShader)
            {
                visualRenderers[i].tgtRenderer.materials = visualRenderers[i].ghostMaterials;
            }
            else
            {
                visualRenderers[i].tgtRenderer.materials = visualRenderers[i].originalMaterials;
            }
        }
    }

	public void SetVisualAlpha(float newAlpha)
	{
		alpha = newAlpha;	//Note that the shadow uses this alpha and not the material that this method changes
		
		// The material alpha is never below GhostTransparenceMin. For example, with a minimum of
		// 0.2, a value of 0.05 gives materials 0.2, while the alpha field keeps 0.05.
		newAlpha = Mathf.Max(PrefabManager.PrefabEntity.visualConfigGlobal.GhostTransparenceMin,newAlpha);
		
        for (int i = 0; i < visualRenderers.Count; ++i)
        {
            Renderer r = visualRenderers[i].tgtRenderer;
            if (r == null)
            {
                continue;
            }
            // Writes to whichever array is currently on the renderer, so in ghost mode the ghost
            // materials are faded.
            for (int j = 0; j < r.materials.Length; ++j)
            {
                Color c = new Color(r.materials[j].color.r, r.materials[j].color.g, r.materials[j].color.b, newAlpha);
                r.materials[j].color = c;
            }
        }
    }
	
	public override void Update()
	{
		bool usingGhost = false;
		float ghostLOD = PrefabManager.PrefabEntity.visualConfigGlobal.GhostLod;
		float playerDistance = (KartBehaviour.instance.visual.position - kart.position).magnitude;
		// Compared as a squared distance against ghostLOD squared, which avoids a square root.
		float cameraDist = (Camera.main.transform.position - kart.position).sqrMagnitude;
		
		if (cameraDist > ghostLOD * ghostLOD)	//Performance: If kart is too far away we deactivate everything related to the ghost
		{
			usingGhost = false;
			kartEffects.gameObject.SetActive(false);
		}
		else
		{
			// For example, with a GhostLod of 20, a kart 15 from the camera and 10 from the player
			// is ghosted, with curve input t = 0.5.
			usingGhost = playerDistance <= ghostLOD;
			kartEffects.gameObject.SetActive(true);
		}
		
		if(usingGhost)
		{
			if(!isUsingGhostShaders)
			{
				isUsingGhostShaders = true;
				ChangeVisualShaders(true);
			}
			float t = Mathf.Clamp(Mathf.InverseLerp(0f, ghostLOD, playerDistance), 0f, 1f);
			SetVisualAlpha(PrefabManager.PrefabEntity.visualConfigGlobal.GhostLODCurve.Evaluate(t));
			// Effects stay visible only when the kart is near the camera but farther than ghostLOD
			// from the player.
			kartEffects.gameObject.SetActive(false);	//Disable particles
			
		}
		else
		{
			if(isUsingGhostShaders)
			{
				isUsingGhostShaders = false;
				ChangeVisualShaders(false);
			}
			alpha = 1f;
		}
		
		// The base update runs after alpha has been set for this frame.
		base.Update();
	}
	
	protected override void UpdateShadow()
	{
		kartShadow.SetShadowDistance(myKartInput.m_currentKartDistanceToTrack, alpha);
	}

	private void OnDestroy()
	{
		// Init never ran, so there is nothing to destroy.
		if (visualRenderers == null)
		{
			return;
		}
		for (int i = 0; i < visualRenderers.Count; ++i)
		{
			for (int j = 0; j < visualRenderers[i].ghostMaterials.Length; ++j)
			{
				Destroy(visualRenderers[i].ghostMaterials[j]);
				Destroy(visualRenderers[i].originalMaterials[j]);
			}
		}
		for (int i = 0; i < instancedMaterials.Count; ++i)
		{
			Destroy(instancedMaterials[i]);
		}
	}
}

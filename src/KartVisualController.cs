/*
 * Drives the kart's visible body separately from its physics transform. Each frame it eases the
 * body's rotation toward the kart's, adding a yaw while KartPhysics reports a drift, and passes
 * the kart's distance to the track to the shadow. For ghost and AI karts it also switches detail
 * levels in LateUpdate by camera depth, using renderers and child objects gathered once in Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class KartVisualController : KartMonoBehaviour
{
    protected Transform kartVisual;
    public Transform kart;
    protected KartPhysics myKartInput;
    protected ShadowController kartShadow;
    protected KartEffectController kartEffects;

    protected bool endedDrifting;
    protected bool endedDriftingCalled;

    protected int deltaTimeSmothness = 1;
    public bool IsLodAcived;

    private Camera mainCamera;

    private List<Renderer> kartRenderers;
    private GameObject[] lods;

    public virtual void Init(KartBehaviour kart, Transform kartVisual, KartPhysics myKartInput,
        ShadowController kartShadow, KartEffectController kartEffects)
    {
        this.kart = kart.transform;
        this.myKartInput = myKartInput;
        this.kartShadow = kartShadow;
        this.kartEffects = kartEffects;
        this.kartVisual = kartVisual;

        // Only ghost and AI karts switch detail levels; any other kart keeps full detail, since
        // LodManager returns early.
        IsLodAcived = kart is KartBehaviourGhost || kart is KartBehaviourAI;
    }

    void Start()
    {
        mainCamera = Camera.main;
        FindLods();
    }

    public void Reset()
    {
        transform.rotation = this.kart.transform.rotation;

        EndedDriftingEffect();
    }

    public virtual void Update()
    {
        DriftManager();

        UpdateShadow();
    }

    void LateUpdate()
    {
        LodManager();
    }

    #region Managers

    void DriftManager()
    {
        if (myKartInput == null) return;
        
        if (myKartInput.m_isDriftTurningLeft)
    {
      endedDrifting = true;
      // A lerp fraction of deltaTime·3 moves about 5% of the remaining angle per frame at 60 fps,
      // so the body swings into the drift slowly. Right drifts use the positive angle.
      this.transform.rotation = Quaternion.Lerp(this.transform.rotation, this.kart.transform.rotation * Quaternion.AngleAxis(-GetDriftAngle(), Vector3.up), Time.deltaTime * 3f);
    }
    else if (myKartInput.m_isDriftTurningRight)
    {
      endedDrifting = true;
      this.transform.rotation = Quaternion.Lerp(this.transform.rotation, this.kart.transform.rotation * Quaternion.AngleAxis(GetDriftAngle(), Vector3.up), Time.deltaTime * 3f);
    }
    else if (endedDrifting)
    {
      // The flag keeps the delayed reset from being scheduled more than once. For one second after
      // a drift the body recovers at rate 10 instead of 15.
      if (!endedDriftingCalled)
      {
        this.Invoke("EndedDriftingEffect", 1f);
        endedDriftingCalled = true;
      }
      this.transform.rotation = Quaternion.Lerp(base.transform.rotation, this.kart.transform.rotation, Time.deltaTime * 10f);
    }
    else
      this.transform.rotation = Quaternion.Lerp(this.transform.rotation, this.kart.transform.rotation, Time.deltaTime * 15f);
    }

    private float GetDriftAngle()
    {
        var config = PrefabManager.PrefabEntity.visualConfigGlobal;
        // The drift stat picks the angle, so 0.5 gives the midpoint of DriftAngleMin and
        // DriftAngleMax.
        return Mathf.Lerp(config.DriftAngleMin, config.DriftAngleMax, myKartInput.m_config.drift);
    }

    protected virtual void UpdateShadow()
    {
        kartShadow.SetShadowDistance(myKartInput.m_currentKartDistanceToTrack, 1f);
    }

    void EndedDriftingEffect()
    {
        endedDrifting = false;
        endedDriftingCalled = false;
    }

    #endregion

    #region Lods

    void FindLods()
    {
        // Renderers under the first child make up full detail. Those on objects whose name
        // contains Box are dropped from the list, so ActiveLod never touches them.
        kartRenderers = new List<Renderer>(transform.GetChild(0).gameObject.GetComponentsInChildren<MeshRenderer>());
        for (int i=kartRenderers.Count - 1; i >= 0; i--)
        {
            if (kartRenderers[i].gameObject.name.Contains("Box"))
                kartRenderers.RemoveAt(i);
        }
        kartRenderers.AddRange(transform.GetChild(0).gameObject.GetComponentsInChildren<SkinnedMeshRenderer>());

        // Expects one child per detail level, with child 0 as full detail, so the kart needs at
        // least LodAmounts.Length + 1 children.
        lods = new GameObject[KartPartLod.LodAmounts.Length + 1];
        for (int i = 0; i < lods.Length; i++)
        {
            lods[i] = transform.GetChild(i).gameObject;
        }
    }

    void LodManager()
    {
        if (!IsLodAcived) return;
        
        var screenPos = mainCamera.WorldToScreenPoint(transform.position);

        if (screenPos.z < 0)
        {
            ActiveLod(KartPartLod.LodDist.Length);
            return;
        }

        // Picks the first threshold the depth is under: with LodDist {10, 30}, depth 5 gives 0,
        // depth 20 gives 1 and depth 50 gives 2. A negative depth means the kart is behind the
        // camera and gets the last level.
        for (int i = 0; i < KartPartLod.LodDist.Length; i++)
        {
            if (screenPos.z < KartPartLod.LodDist[i])
            {
                ActiveLod(i);
                return;
            }
        }

        ActiveLod(KartPartLod.LodDist.Length);
    }

    void ActiveLod(int index)
    {
        // Level 0 turns the full-detail renderers on and every other child off. Higher levels turn
        // those renderers off and activate only the matching child.
        var rendererActive = index == 0;
        foreach(var renderer in kartRenderers)
        {
            if(renderer != null)
                renderer.enabled = rendererActive;
        }

        for (int i = 1; i < lods.Length; i++)
        {
            lods[i].SetActive(i == index);
        }
    }

    #endregion

}

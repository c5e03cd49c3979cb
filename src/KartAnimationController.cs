/*
 * Collects one animation controller per kart part and relays race and animation events to all of
 * them. Init must run first: it asks KartAnimatorFactory for a controller for each part of the
 * build and keeps only the non-null ones. The other methods loop over that list.
 */
using System.Collections.Generic;
using UnityEngine;

public class KartAnimationController : MonoBehaviour
{
    private List<KartPartAnimationController> m_partsAnimControllers;
    private KartBehaviour m_behaviour;

	public KartAnimationController()
	{
	}

    #region Init
    public void Init(KartBehaviour behaviour, KartBuild build)
    {
        m_behaviour = behaviour;

        // The list is rebuilt on every Init, so a second call drops the earlier controllers.
        m_partsAnimControllers = new List<KartPartAnimationController>();

        List<KartPart> allparts = build.GetAllParts();

        for (int i = 0; i < allparts.Count; ++i)
        {
			KartPartAnimationController partController = KartAnimatorFactory.CreateAnimationController(behaviour, allparts[i]);
            // Parts without an Animator or controller asset get null from the factory and are
            // skipped.
            if (partController != null)
            {
                m_partsAnimControllers.Add(partController);
            }
        }
    }
    #endregion Init

    #region Race Events
    public void RaceStart() {
        for (int i = 0; i < m_partsAnimControllers.Count; ++i)
        {
            m_partsAnimControllers[i].StartRace();
        }
    }

    public void RaceOver(int result)
    {
        for (int i = 0; i < m_partsAnimControllers.Count; ++i)
        {
            m_partsAnimControllers[i].FinishRace(result);
        }
    }
    #endregion Race Events

    internal void CheerUp() {
        PlayKartAnimation(KartPartAnimation.CheerUp);
    }

    /// <summary>
    /// Delay and speed are passed on unchanged, and each part controller decides how to use them.
    /// </summary>
    public void PlayKartAnimation(KartPartAnimation anim, float delay = 0, float speed = 1)
    {
        for (int i = 0; i < m_partsAnimControllers.Count; ++i)
        {
            m_partsAnimControllers[i].PlayAnimation(anim, delay, speed);
        }
    }
}

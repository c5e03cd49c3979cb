/*
 * Drives each wheel's particle effects from drift, skid and offroad values that other code sets
 * through internal properties. Each setter returns early when the value is unchanged, so effects
 * are only touched on a change. It then sends the same result to all four WheelFX holders, and
 * each holder multiplies it by its own scale. The drift tiers compare against the thresholds that
 * InitDriftTimers stores, and both thresholds are zero until it runs. SetSkin swaps the smoke and
 * offroad effects for skinned copies. SetPosition reparents the effects onto given wheel
 * transforms, and CreateHitFX spawns short-lived hit effects.
 */
using UnityEngine;

public class KartEffectController : KartMonoBehaviour
{
	/// <summary>
	/// Groups the effects at one wheel. Any of them may be left unassigned, and every method checks
	/// each one for null before using it.
	/// </summary>
	[System.Serializable]
	public class WheelFX
	{
        public FXScale smoke;
        
		public FXScale driftLow;
		public FXScale driftHigh;
		public FXScale driftSuper;
		
		public FXScale offroad;
		
		/// <summary>
		/// Multiplies every status written by the Update methods below, which lets each wheel show
		/// its effects at a different strength.
		/// </summary>
		public float scale = 1f;
		
		/// <summary>
		/// Assigning transform.parent keeps the effect's world rotation and scale. Only the local
		/// position is reset, so the effect sits on the wheel transform's origin.
		/// </summary>
		public void SetPos(Transform parent)
		{
			if (smoke != null)
			{
				smoke.transform.parent = parent;
				smoke.transform.localPosition = Vector3.zero;
			}
			
			if (driftLow != null)
			{
				driftLow.transform.parent = parent;
				driftLow.transform.localPosition = Vector3.zero;
			}

			if (driftHigh != null)
			{
				driftHigh.transform.parent = parent;
				driftHigh.transform.localPosition = Vector3.zero;
			}
			
			if (driftSuper != null)
			{
				driftSuper.transform.parent = parent;
				driftSuper.transform.localPosition = Vector3.zero;
			}
			
			if (offroad != null)
			{
				offroad.transform.parent = parent;
				offroad.transform.localPosition = Vector3.zero;
			}
		}
		
		/// <summary>
		/// All three tiers are written on every call, so passing one nonzero value and two zeros
		/// switches the wheel to exactly that tier.
		/// </summary>
		public void UpdateDriftFX(float scaleDriftLow, float scaleDriftHigh, float scaleDriftSuper)
		{
            if (driftLow != null)
			{
				driftLow.status = scaleDriftLow * scale;
			}

			if (driftHigh != null)
			{
				driftHigh.status = scaleDriftHigh * scale;
			}
			
			if (driftSuper != null)
			{
				driftSuper.status = scaleDriftSuper * scale;
			}
		}

		public void UpdateSmokeFX(float scaleSmoke)
		{
			if (smoke != null)
			{
				smoke.status = scaleSmoke * scale;
			}
		}
		
		/// <summary>
		/// A positive value activates the offroad object and sets its status. Zero deactivates the
		/// object and leaves its last status as it was.
		/// </summary>
		public void UpdateOffroadFX(float scaleOffroad)
		{
			if (offroad != null)
			{
				if (scaleOffroad > 0f)
				{
					offroad.gameObject.SetActive(true);
					offroad.status = scaleOffroad * scale;
				}
				else
				{
					offroad.gameObject.SetActive(false);
				}
			}
		}
	};
	
	public WheelFX wheelRearLeft;
	public WheelFX wheelRearRight;
	
	public WheelFX wheelFrontLeft;
	public WheelFX wheelFrontRight;
	
	public GameObject m_prefabHitFX;
	
	//Drift
	float firstDriftPercent;
	float secondDriftPercent;
	/// <summary>
	/// Starts at -1 so that the first real value passes the equality check and sets the effects.
	/// </summary>
	float driftAmount = -1f;
	internal float DriftAmount
	{
		get {return driftAmount;}
		set
		{
			if (value == driftAmount) return;
			driftAmount = value;
			// For example, with thresholds of 0.3 and 0.7, a value of 0.2 turns everything off. A
			// value of 0.5 shows low sparks, 0.8 shows high sparks, and 1 or more shows super
			// sparks at full strength.
			if (driftAmount < firstDriftPercent)
			{
				wheelRearLeft.UpdateDriftFX(0f, 0f, 0f);
				wheelRearRight.UpdateDriftFX(0f, 0f, 0f);
				wheelFrontLeft.UpdateDriftFX(0f, 0f, 0f);
				wheelFrontRight.UpdateDriftFX(0f, 0f, 0f);
			}
			else if (driftAmount >= firstDriftPercent && driftAmount < secondDriftPercent)
			{
				// The clamp makes sparks appear at 0.7 strength instead of zero. For example, 0.5
				// between thresholds of 0.3 and 0.7 gives InverseLerp 0.5, which is clamped up to
				// 0.7, while 0.65 gives 0.875.
				float scaleSparks = Mathf.Clamp(Mathf.InverseLerp(firstDriftPercent, secondDriftPercent, driftAmount), 0.7f, 1f);
				wheelRearLeft.UpdateDriftFX(scaleSparks, 0f, 0f);
				wheelRearRight.UpdateDriftFX(scaleSparks, 0f, 0f);
				wheelFrontLeft.UpdateDriftFX(scaleSparks, 0f, 0f);
				wheelFrontRight.UpdateDriftFX(scaleSparks, 0f, 0f);
            }
            else if (driftAmount >= secondDriftPercent && driftAmount < 1f)
			{
				float scaleSparks = Mathf.Clamp(Mathf.InverseLerp(secondDriftPercent, 1f, driftAmount), 0.7f, 1f);
				wheelRearLeft.UpdateDriftFX(0f, scaleSparks, 0f);
				wheelRearRight.UpdateDriftFX(0f, scaleSparks, 0f);
				wheelFrontLeft.UpdateDriftFX(0f, scaleSparks, 0f);
				wheelFrontRight.UpdateDriftFX(0f, scaleSparks, 0f);
            }
            else
			{
				wheelRearLeft.UpdateDriftFX(0f, 0f, 1f);
				wheelRearRight.UpdateDriftFX(0f, 0f, 1f);
				wheelFrontLeft.UpdateDriftFX(0f, 0f, 1f);
				wheelFrontRight.UpdateDriftFX(0f, 0f, 1f);
			}
		}
	}
	
	/// <summary>
	/// Skid values at or below skiddingStart show no smoke. Above it, the smoke ramps up
	/// skiddingMul times faster than a plain linear remap.
	/// </summary>
	const float skiddingStart = 0.05f;
	const float skiddingMul = 3f;
	float skiddingAmount = -1f;
	internal float SkiddingAmount
	{
		get {return skiddingAmount;}
		set
		{
			if (value == skiddingAmount) return;
			skiddingAmount = value;

            if (skiddingAmount <= skiddingStart)
            {
                wheelRearLeft.UpdateSmokeFX(0f);
                wheelRearRight.UpdateSmokeFX(0f);
                wheelFrontLeft.UpdateSmokeFX(0f);
                wheelFrontRight.UpdateSmokeFX(0f);
            }
            else
            {
                // For example, a skid of 0.2 gives 3 × 0.15 / 0.95 ≈ 0.47, and smoke reaches full
                // strength at about 0.367.
                float smoke = Mathf.Min(1f, skiddingMul * (skiddingAmount - skiddingStart) / (1f - skiddingStart));
                wheelRearLeft.UpdateSmokeFX(smoke);
                wheelRearRight.UpdateSmokeFX(smoke);
                wheelFrontLeft.UpdateSmokeFX(smoke);
                wheelFrontRight.UpdateSmokeFX(smoke);
            }
		}
	}
	
	//Offroad
	bool offroadWheelRearL = false;
	/// <summary>
	/// Each wheel's offroad flag is sent to its own wheel as 1 or 0, and only when the flag
	/// changes.
	/// </summary>
	internal bool OffroadWheelRearL
	{
		get {return offroadWheelRearL;}
		set
		{
			if (value == offroadWheelRearL) return;
			offroadWheelRearL = value;
			wheelRearLeft.UpdateOffroadFX(offroadWheelRearL? 1f : 0f);
		}
	}
	
	bool offroadWheelRearR = false;
	internal bool OffroadWheelRearR
	{
		get {return offroadWheelRearR;}
		set
		{
			if (value == offroadWheelRearR) return;
			offroadWheelRearR = value;
			wheelRearRight.UpdateOffroadFX(offroadWheelRearR? 1f : 0f);
		}
	}
	
	bool offroadWheelFrontL = false;
	internal bool OffroadWheelFrontL
	{
		get {return offroadWheelFrontL;}
		set
		{
			if (value == offroadWheelFrontL) return;
			offroadWheelFrontL = value;
			wheelFrontLeft.UpdateOffroadFX(offroadWheelFrontL? 1f : 0f);
		}
    }

    

    bool offroadWheelFrontR = false;
	internal bool OffroadWheelFrontR
	{
		get {return offroadWheelFrontR;}
		set
		{
			if (value == offroadWheelFrontR) return;
			offroadWheelFrontR = value;
			wheelFrontRight.UpdateOffroadFX(offroadWheelFrontR? 1f : 0f);
		}
	}

	/// <summary>
	/// The thresholds are stored as given and compared directly with DriftAmount, so they must be
	/// on the same scale.
	/// </summary>
	public void InitDriftTimers(float firstDriftTime, float secondDriftTime)
	{
		firstDriftPercent = firstDriftTime;
		secondDriftPercent = secondDriftTime;
	}
	
	public void CreateHitFX(Vector3 pos, Vector3 dir, Transform parent)
	{
		// The effect faces along dir and is destroyed two seconds after it spawns.
		GameObject hitFX = (GameObject)Instantiate(m_prefabHitFX, pos, Quaternion.LookRotation(dir), parent);
		
		if (hitFX != null) Destroy(hitFX, 2f);
	}
	
	void Awake()
	{
    }

    public void SetSkin()
    {
        FXScale offroadParticlesSkin = SkinManager.GetKartOffRoadParticlesSkin();
        FXScale smokeParticlesSkin = SkinManager.GetKartSmokeParticlesSkin();
        SetWheelFXSkin(wheelRearLeft, offroadParticlesSkin, smokeParticlesSkin);
        SetWheelFXSkin(wheelRearRight, offroadParticlesSkin, smokeParticlesSkin);
        SetWheelFXSkin(wheelFrontLeft, offroadParticlesSkin, smokeParticlesSkin);
        SetWheelFXSkin(wheelFrontRight, offroadParticlesSkin, smokeParticlesSkin);
    }

    /// <summary>
    /// Replaces each existing effect with a copy of the skin prefab under the same parent, carrying
    /// over its local placement and scale. Because WheelFX is a class, assigning to wheel.offroad
    /// or wheel.smoke changes the holder this controller uses. The implicit bool checks skip null
    /// or already-destroyed objects.
    /// </summary>
    public void SetWheelFXSkin(WheelFX wheel, FXScale offRoadParticles, FXScale smokeParticles)
    {
        if (wheel.offroad && offRoadParticles)
        {
            FXScale offroad = Instantiate(offRoadParticles, wheel.offroad.transform.parent);
            offroad.transform.position = wheel.offroad.transform.position;
            offroad.transform.localPosition = wheel.offroad.transform.localPosition;
            offroad.transform.rotation = wheel.offroad.transform.rotation;
            offroad.transform.localRotation = wheel.offroad.transform.localRotation;
            offroad.transform.localScale = wheel.offroad.transform.localScale;
            Destroy(wheel.offroad.gameObject);
            wheel.offroad = offroad;
        }

        if (wheel.smoke && smokeParticles)
        {
            FXScale smoke = Instantiate(smokeParticles, wheel.smoke.transform.parent);
            smoke.transform.position = wheel.smoke.transform.position;
            smoke.transform.localPosition = wheel.smoke.transform.localPosition;
            smoke.transform.rotation = wheel.smoke.transform.rotation;
            smoke.transform.localRotation = wheel.smoke.transform.localRotation;
            smoke.transform.localScale = wheel.smoke.transform.localScale;
            Destroy(wheel.smoke.gameObject);
            wheel.smoke = smoke;
        }
    }
	
	/// <summary>
	/// Zeroes this controller's own local position, then attaches each wheel's effects to the given
	/// wheel transforms.
	/// </summary>
	public void SetPosition(Transform RearWheelLPos, Transform RearWheelRPos, Transform FrontWheelLPos, Transform FrontWheelRPos)
	{
		transform.localPosition = Vector3.zero;
		wheelRearLeft.SetPos(RearWheelLPos);
		wheelRearRight.SetPos(RearWheelRPos);
		wheelFrontLeft.SetPos(FrontWheelLPos);
		wheelFrontRight.SetPos(FrontWheelRPos);		
	}
	
	void SetDrifSmoke(ParticleSystem particle)
	{
		particle.Play();
	}

    internal void ShowBoost(bool show)
    {
    }

    internal void ShowFlowerGlow(bool show)
    {
    }
}

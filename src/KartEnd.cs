// The front or the rear of a kart: it carries two wheels (and the rear the spoiler) on its helpers and the engine and offroad sounds.
using UnityEngine;

public class KartEnd : KartPart
{
	public const string WHEEL_RIGHT_HELPER = "WheelRightHelper";
	public const string WHEEL_LEFT_HELPER = "WheelLeftHelper";
	public const string SPOILER_HELPER = "SpoilerHelper";

	public Transform wheelRightHelper;
	public Transform wheelLeftHelper;
	public Transform spoilerHelper;

	// Engine sounds of a rear; null leaves the kart's own.
	public SoundBlender soundEngineRunning;
	public SoundBlender soundEngineIdle;
	public SoundBlender soundEngineBlowoff;
	// Offroad sound of a body; one with no clip leaves the kart's own.
	public SoundBlender soundOffroad = new SoundBlender();

	private KartWheel m_wheelRight;
	private KartWheel m_wheelLeft;
	private KartSpoiler m_spoiler;

	public override void InitAsset()
	{
		base.InitAsset();
		wheelRightHelper = FindHelper(wheelRightHelper, WHEEL_RIGHT_HELPER);
		wheelLeftHelper = FindHelper(wheelLeftHelper, WHEEL_LEFT_HELPER);
		spoilerHelper = FindHelper(spoilerHelper, SPOILER_HELPER);
	}

	public void Init(KartWheel wheelRight, KartWheel wheelLeft, KartSpoiler spoiler)
	{
		m_wheelRight = wheelRight;
		m_wheelLeft = wheelLeft;
		m_spoiler = spoiler;
	}

	// Puts the wheels and the spoiler on this end's helpers.
	public void ResolveSnap()
	{
		SnapTo(m_wheelRight, wheelRightHelper);
		SnapTo(m_wheelLeft, wheelLeftHelper);
		SnapTo(m_spoiler, spoilerHelper);
	}

	/// <summary>
	/// World point midway between the bottoms of this end's two wheels (where they touch the
	/// ground); the end's own position when it has no wheels.
	/// </summary>
	public Vector3 GetWheelBase()
	{
		if (m_wheelRight == null || m_wheelLeft == null)
		{
			return transform.position;
		}
		return (m_wheelRight.baseHelper.position + m_wheelLeft.baseHelper.position) * 0.5f;
	}
}

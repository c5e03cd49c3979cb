// The cockpit of a kart (the driver's body): it names the kart and carries the front and rear on its helpers.
using UnityEngine;

public class KartCockpit : KartPart
{
	public const string FRONT_HELPER = "FrontHelper";
	public const string REAR_HELPER = "RearHelper";

	public KartName kartName;

	public Transform frontHelper;
	public Transform rearHelper;

	private KartEnd m_rear;
	private KartEnd m_front;

	public override void InitAsset()
	{
		base.InitAsset();
		frontHelper = FindHelper(frontHelper, FRONT_HELPER);
		rearHelper = FindHelper(rearHelper, REAR_HELPER);
	}

	public void Init(KartEnd rear, KartEnd front)
	{
		m_rear = rear;
		m_front = front;
	}

	// Puts the rear and the front on the cockpit's helpers.
	public void ResolveSnap()
	{
		SnapTo(m_rear, rearHelper);
		SnapTo(m_front, frontHelper);
	}

	/// <summary>
	/// Pitch in degrees, about the kart's right axis, that brings the bottoms of the front and rear
	/// wheels to one height (front wheels higher than the rear give a positive, nose-down angle).
	/// Call after the ends have snapped their wheels.
	/// </summary>
	public float GetKartRotation()
	{
		if (m_rear == null || m_front == null)
		{
			return 0f;
		}

		Vector3 rearBase = transform.InverseTransformPoint(m_rear.GetWheelBase());
		Vector3 frontBase = transform.InverseTransformPoint(m_front.GetWheelBase());
		float length = frontBase.z - rearBase.z;
		if (Mathf.Abs(length) < 0.0001f)
		{
			return 0f;
		}
		return Mathf.Atan2(frontBase.y - rearBase.y, length) * Mathf.Rad2Deg;
	}
}

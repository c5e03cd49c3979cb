/*
 * Animates wheel meshes from the kart's movement. Each frame it measures how far the kart moved
 * along its forward axis and turns that into a spin angle and UV scroll for every visible wheel.
 * It also aims the steering wheels from the KartPhysics turn flags and eases each wheel's parent
 * toward a suspension height. Init must run first to record wheel sizes and rest rotations. The
 * after-race portal mode uses a fixed distance and holds steering and height still.
 */
using UnityEngine;

// Control the spinning of the wheel, its vertical steering and traction
public class KartWheelsController : KartMonoBehaviour
{
  public float m_moveWheelSpeed = 25;
  public KartWheel[] m_steeringWheels;
  public KartWheel[] m_tractionWheels;

  // Movement related vars
  private Rigidbody m_myKartRigidbody;
  private KartPhysics m_myKartInput;
  /// <summary>
  /// Holds rest rotations for only the first two steering wheels. WheelUpdate indexes it by wheel
  /// position, so it expects at most two steering wheels.
  /// </summary>
  private Quaternion[] m_initialRotationSteeringWheels;
  private Vector3 m_steeringWheelTurnVector;
  private float m_steeringWheelCycleDistance;
  private float m_tractionWheelCycleDistance;
  private float m_steeringWheelScale;
  private float m_tractionWheelScale;

  Vector3 m_lastKartPosition;
  bool m_afterRacePortalAutoMode;

  public void ToggleAfterRacePortalAutoMode(bool option)
  {
      m_afterRacePortalAutoMode = option;
  }

  public void Init(Rigidbody kartRigidBody, KartPhysics kartInput, KartWheel[] steeringWheels, KartWheel[] tractionWheels)
  {
    m_myKartRigidbody = kartRigidBody;
    m_lastKartPosition = kartRigidBody.transform.position;
    m_myKartInput = kartInput;
    m_steeringWheels = steeringWheels;
    m_tractionWheels = tractionWheels;
    m_afterRacePortalAutoMode = false;

    // With fewer than two steering wheels the turn vector is zero and the rest rotations are
    // identity, so steering changes nothing visible.
    if (steeringWheels.Length > 1)
    {
      m_steeringWheelTurnVector = steeringWheels[0].GetWheelTurnVector();

      m_steeringWheelCycleDistance = 2f * Mathf.PI * steeringWheels[0].GetRadiusY(false);
      m_initialRotationSteeringWheels = new Quaternion[]{ steeringWheels[0].transform.localRotation, steeringWheels[1].transform.localRotation };
      m_steeringWheelScale = steeringWheels[0].GetWorldScale();
    }
    else
    {
      m_steeringWheelTurnVector = Vector3.zero;
      m_initialRotationSteeringWheels = new Quaternion[]{ Quaternion.identity, Quaternion.identity };
    }

    if (tractionWheels.Length > 1)
    {
      m_tractionWheelCycleDistance = 2f * Mathf.PI * tractionWheels[0].GetRadiusY(false);
      m_tractionWheelScale = tractionWheels[0].GetWorldScale();
    }
  }

  public void Update(){
    WheelUpdate();
  }

  private void WheelUpdate()
  {

    if (m_myKartInput == null)
    {
      m_myKartInput = GetComponent<KartPhysics>();
      return;
    }

    float velocity;
    if (m_afterRacePortalAutoMode)
    {
        velocity = 1;
    }
    else
    {
        Vector3 direction = m_lastKartPosition - m_myKartRigidbody.transform.position;
        m_lastKartPosition = m_myKartRigidbody.transform.position;

        // A per-frame distance, not a speed. The projection's length is never negative, so
        // SpinWheel takes the spin direction from m_isReverse. Auto mode doesn't update the last
        // position, so the first frame after leaving it counts all the movement made in between.
        velocity = Vector3.Project(direction, m_myKartRigidbody.transform.forward).magnitude;
    }

    // steering wheel
    for (int i = 0; i < m_steeringWheels.Length; i++)
    {
      KartWheel wheel = m_steeringWheels[i];
      Quaternion initialRotation = m_initialRotationSteeringWheels[i];

      if (!wheel.IsVisible) continue;

      // Rotation
      SpinWheel(wheel, velocity, m_steeringWheelCycleDistance);

      if (m_afterRacePortalAutoMode)
      {
          wheel.transform.localRotation = initialRotation;
          continue;
      }

      // Vertical steering
      if (m_myKartInput.m_isDriftTurningLeft)
        wheel.transform.localRotation = initialRotation * Quaternion.Euler(m_steeringWheelTurnVector * 0.75f);

      if (m_myKartInput.m_isDriftTurningRight)
        wheel.transform.localRotation = initialRotation * Quaternion.Euler(m_steeringWheelTurnVector * 0.75f);

      // Left and right use the same formula, so the wheel's direction comes from the sign
      // TurnForAnimation returns.
      if (m_myKartInput.m_isTurningLeft && !m_myKartInput.m_isTurningRight)
        wheel.transform.localRotation = initialRotation * Quaternion.Euler(m_steeringWheelTurnVector * m_myKartInput.TurnForAnimation());

      if (m_myKartInput.m_isTurningRight && !m_myKartInput.m_isTurningLeft)
        wheel.transform.localRotation = initialRotation * Quaternion.Euler(m_steeringWheelTurnVector * m_myKartInput.TurnForAnimation());

      // Neither or both turn inputs return the wheel to its rest rotation.
      if ((!m_myKartInput.m_isTurningRight && !m_myKartInput.m_isTurningLeft) || (m_myKartInput.m_isTurningRight && m_myKartInput.m_isTurningLeft))
        wheel.transform.localRotation = initialRotation;


      // Local Wheel height
      MoveWheelOffset(wheel, m_steeringWheelScale);
    }

    // traction wheel
    for (int i = 0; i < m_tractionWheels.Length; i++)
    {
        // In auto mode traction wheels use -1 instead of the steering wheels' 1.
        if (m_afterRacePortalAutoMode)
            velocity = -1;

        KartWheel wheel = m_tractionWheels[i];

      if (!wheel.IsVisible) continue;

      // Rotation
      SpinWheel(wheel, velocity, m_tractionWheelCycleDistance);

      MoveWheelOffset(wheel, m_tractionWheelScale);
    }
  }

  private void SpinWheel(KartWheel wheel, float kartSpeed, float wheelCycleDistance)
  {
    // Converts distance to degrees: with radius 0.5 the circumference is about 3.14, so moving
    // 0.0314 in a frame spins the wheel 3.6 degrees.
    float spinningDist = kartSpeed * 360f / wheelCycleDistance;
    if (!m_myKartInput.m_isReverse)
      wheel.visual.transform.Rotate(-spinningDist, 0f, 0.0f, Space.Self);
    else
      wheel.visual.transform.Rotate(spinningDist, 0f, 0.0f, Space.Self);

    if (wheel.animMaterials == null) return;

    foreach (AnimMaterial animMaterial in wheel.animMaterials)
    {
      if (animMaterial.m_object == null) continue;
      foreach (Material material in animMaterial.m_object.materials)
      {
        // An empty filter name animates every material on the object; otherwise only materials
        // whose name contains the filter are animated.
        if ((animMaterial.m_object != null && animMaterial.m_filterMaterialName.Length == 0) || material.name.Contains(animMaterial.m_filterMaterialName))
        {
            // Left wheels scroll the other way. The offset is this frame's spin times the scroll
            // rate, kept within (-1, 1) by the remainder, so 3.6 degrees with a scroll of 0.1
            // gives 0.36.
            float spinningFactor = wheel.wheelPosition == WheelPosition.Left ? -spinningDist : spinningDist;
          material.SetTextureOffset("_MainTex", new Vector2(((spinningFactor * animMaterial.m_scrollUV.x) % 1), ((spinningFactor * animMaterial.m_scrollUV.y) % 1)));
        }
      }
    }
  }

  /// <summary>
  /// Apply a wheel height depending on the kart velocity and the acceleration
  /// </summary>
  /// <param name="wheel"></param>
  /// <param name="wheelScale"></param>
  private void MoveWheelOffset(KartWheel wheel, float wheelScale)
  {
      if (m_afterRacePortalAutoMode) return;

      var yOffsetToWheel = new Vector3(0, PrefabManager.PrefabEntity.visualConfigGlobal.WheelYOffset, 0);

    Vector3 newWheelPos = new Vector3() ;
    // The move delta is divided by the wheel's world scale before being used as a local position,
    // then shifted by the global WheelYOffset.
    newWheelPos.y = wheel.GetWheelMoveDelta(m_myKartInput) / wheelScale;
    newWheelPos += yOffsetToWheel;

    // The smaller of the fixed and frame time steps, times m_moveWheelSpeed, gives the lerp
    // fraction. A 0.016 s frame with speed 25 closes 40% of the gap.
    float speed = Mathf.Min(Time.fixedDeltaTime, Time.deltaTime);
    wheel.visual.parent.localPosition = Vector3.Lerp(wheel.visual.parent.localPosition, newWheelPos, speed * m_moveWheelSpeed);
  }
}

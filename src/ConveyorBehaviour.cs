/*
 * Conveyor surface that counts as hit at any position and adds no speed, acceleration or boost;
 * its one effect is a push vector along its own forward or right axis, with the sign set by
 * m_direction.
 */
using UnityEngine;

/// <summary>
/// Racing lane, static and moving.
/// </summary>
class ConveyorBehaviour : RaceableObject
{
	public ConveyorDirection m_direction;

	// allow cars on
	internal override bool IsColliding (Vector3 position)
	{
		return true;
	}

	internal override float AccelerationEffect()
	{
        return 0;
	}

	internal override float SpeedEffect()
	{
		return 0;
	}
	
	internal override float GetBoost()
	{
		return 0;
	}
	
	internal override Vector3 SpeedVector(Vector3 kartForward)
	{
		switch(m_direction)
		{
		case ConveyorDirection.Forward:
			return this.transform.forward * START_RANGE;

		case ConveyorDirection.Backwards:
			return -this.transform.forward * START_RANGE;

		case ConveyorDirection.Right:
			return this.transform.right * START_RANGE;

		case ConveyorDirection.Left:
			return -this.transform.right * START_RANGE;
		}
		// Reached only when m_direction holds a value outside the four handled cases, which leaves
		// the kart without a push.
		return Vector3.zero;
	}
}

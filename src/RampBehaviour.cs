/*
 * Ramp whose acceleration and forward push depend on whether it is short or long, with a boost of
 * 1 for either. It can also drop the track objects around it onto the raceable surface beneath
 * them, snapped to the grid.
 */
using UnityEngine;

class RampBehaviour : RaceableObject 
{
	#region Enums	
	public enum RampType {
		Short,
		Long
	}
	#endregion

	#region Variables
	public RampType m_rampType;
	#endregion

	#region Public methods

	// no effect on speed
    internal override float SpeedEffect()
	{
		return 0;
	}

    internal override float AccelerationEffect()
	{
		switch(m_rampType)
		{
		// Short ramps give twice the acceleration of long ones, while long ones push twice as far
		// along the kart's forward vector.
		case RampType.Long:
			return 2.5f;

		case RampType.Short:
			return 5.0f;
		}
		return 0;
	}

	internal override Vector3 SpeedVector(Vector3 kartForward)
	{
		switch(m_rampType)
		{
		case RampType.Long:
			return kartForward * 2.0f;

		case RampType.Short:
			return kartForward * 1.0f;
		}
		return Vector3.zero;
	}

	internal override bool IsColliding(Vector3 position)
	{
		return true;
	}
	
	internal override float GetBoost()
	{
		switch(m_rampType)
		{
		case RampType.Long:
			return 1.0f;
			
		case RampType.Short:
			return 1.0f;
		}
		return 1;
	}

	internal override void UpdateNearObjectsPositions()
	{
		var _bounds = GetComponentInChildren<Collider>();
		// Without a child collider there is no size to search with, so nothing moves.
		if (!_bounds)
		{
			return;
		}

		// The snapped bounds are averaged and tripled to give the box half-extent; sides 2, 1 and
		// 3 average to 2, so the search reaches 6 each way from the ramp.
		var _cellSide =  _bounds.bounds.size.SnapToDetailedGrid();

		float averageSide = (_cellSide.x + _cellSide.y + _cellSide.z) / 3;
		averageSide *= 3;

		Vector3 _pos = transform.position;
		Vector3 _down = -transform.up;

		var _objects = Physics.OverlapBox(_pos, Vector3.one * averageSide, Quaternion.identity, LayerManager.TrackObjectsMask, QueryTriggerInteraction.Collide);
		for (int o = 0; o < _objects.Length; ++o)
		{
			var	_obj = _objects[o].GetComponentInParent<ObjectBase>();
			if (_obj)
			{
				RaycastHit _hit;
                // Each ray starts averageSide above the object along the ramp's up axis and casts
                // down, so objects slightly under the surface still find it.
                if (OnWheelsPhysics.Raycast(_obj.transform.position + (-_down * averageSide), _down, out _hit, 10000.0f, LayerManager.RaceableMask))
				{
					_obj.transform.position = _hit.point.SnapToDetailedGrid();
				}
			}
		}
	}

	#endregion
}

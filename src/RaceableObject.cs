/*
 * Abstract base for track objects that change a kart's speed, acceleration and boost and that test
 * collisions by position. BoostApplied plays a 3D sound at the kart only while the game is
 * playing, and position tests use the NoObjectReceableMask layers.
 */
using UnityEngine;

abstract class RaceableObject : ObjectBase
{
	internal abstract float SpeedEffect ();
	internal abstract float AccelerationEffect ();
	internal abstract Vector3 SpeedVector (Vector3 kartForward);

    internal abstract float GetBoost();
    internal abstract bool IsColliding(Vector3 position);

    public virtual void BoostApplied(KartBehaviour kart)
    {
        if (GameModeBase.GameModeStatus == GameModeState.Playing)
            ManagerSounds.Play3D(kart.transform, 10.0f, "Powerup booster raceable", 0, 1.0f, 1.0f, -1, string.Empty);

    }

    internal override int GetPositionTestMask()
    {
        return LayerManager.NoObjectReceableMask;
    }
}

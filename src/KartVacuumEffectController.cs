/*
 * Exposes a KartPhysics reference as a public field and has no behaviour of its own.
 */
using Screens.Gameplay;
using UnityEngine;

public class KartVacuumEffectController : KartMonoBehaviour
{
    public KartPhysics myKartInput;

}

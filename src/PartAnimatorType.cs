// Animation controller a kart part gets from KartAnimatorFactory.
public enum PartAnimatorType
{
	SingleClip,
	CockpitAnimator,
	AnimateWithSpeed,
	AnimateWithTurn,
}

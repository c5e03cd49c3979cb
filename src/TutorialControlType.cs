// Control lesson shown by the control tutorial, counted up from the trigger colliders met (1 steer, 2 drift).
public enum TutorialControlType
{
	Null = 0,
	Steer = 1,
	Drift = 2,
}

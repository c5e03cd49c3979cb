// Strength of a haptic pulse.
public enum HapticFeedbackType
{
	Tiny,
	Light,
	Medium,
	Strong,
}

// State of an achievement row, cast from Achievement.status (collecting sets status 1, Unlocked).
public enum AchievementState
{
	Locked = 0,
	Unlocked = 1,
	UnlockNow = 2,
}

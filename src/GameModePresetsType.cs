// Preset used by GameModeLoader when no mode was chosen beforehand.
public enum GameModePresetsType
{
	Timetrial,
	Editor,
}

// Game mode chosen for the next race; GameModeLoader adds the matching controller.
public enum GameModesEnum
{
	TimeTrial,
	Testing,
	StoryRace,
	TestingRace,
	Tutorial,
	StoryBossFight,
}

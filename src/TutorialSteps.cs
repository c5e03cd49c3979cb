// Tutorial steps, stored on the server by name and walked by index from 0.
public enum TutorialSteps
{
	Controls,
	StoryMap,
	ChestsOpen,
	GarageEquip,
}

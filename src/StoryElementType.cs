// Kind of story map element: a track stage or a collectable.
public enum StoryElementType
{
	Track,
	Collect,
}

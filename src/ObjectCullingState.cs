// Visibility phase of a track object under distance culling.
public enum ObjectCullingState
{
	Active,
	FadeIn,
	Inactive,
	FadeOut,
}

// Layers the shadow projector draws on.
public enum ShadowControllerMask
{
	groundAndTrack,
	UI,
}

// Camera projection of the shadow controller.
public enum ShadowControllerProjection
{
	perspective,
	orthographic,
}

// Mode of the track navigation editor.
public enum NavEditorMode
{
	Null,
	Theme,
	Picture,
}

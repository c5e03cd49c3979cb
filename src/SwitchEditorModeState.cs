// How many editor mode buttons are shown.
public enum SwitchEditorModeState
{
	NoButtons,
	OneButton,
	AllButtons,
}

// Buttons shown by the generic dialog: OK only, or yes and no.
public enum DialogType
{
	Information,
	Confirmation,
}

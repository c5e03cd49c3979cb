// Which currencies the top bar shows, by menu section.
public enum TopBarState
{
	HUB,
	Story,
	Cups,
}

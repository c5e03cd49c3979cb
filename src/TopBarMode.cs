// Which buttons the top bar shows.
public enum TopBarMode
{
	AllButtons,
	OnlyCurrency,
	OnlyProfile,
}

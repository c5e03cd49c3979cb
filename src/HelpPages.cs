// Pages of the track editor help, in page order; the name is shown as the page title.
public enum HelpPages
{
	Road,
	Scenery,
	Theme,
	Objects,
	Picture,
	Videos,
}

// What tokens were spent on, reported to analytics by name.
public enum TokenSinkType
{
	TokenStore,
	ChestStore,
	TimedChest,
	TicketsRefill,
	LivesRefill,
}

// Where a kart piece came from, reported to analytics by name.
public enum PieceSourceType
{
	TimedChest,
	CauldronUpgrade,
}

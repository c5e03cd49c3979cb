// Special ability of a kart part, parsed from the data's specialType string.
public enum KartSpecialType
{
	None,
	Nitro,
	SuperDrift,
	Shield,
}

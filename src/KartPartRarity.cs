// Rarity of a kart part or colour, parsed from the data's rarity string.
public enum KartPartRarity
{
	Normal,
	Rare,
	Epic,
	Undead,
}

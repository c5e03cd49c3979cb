// Store tabs; the name is part of a localisation key.
public enum ShopCurrencyType
{
	Tokens,
	Chests,
}

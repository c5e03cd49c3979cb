// Kind of garage item: a kart part or a colour.
public enum ItemType
{
	Part,
	Color,
}

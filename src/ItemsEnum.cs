// Item a kart holds from an item box.
public enum ItemsEnum
{
	none,
	ray,
	boost,
	missile,
	explosion,
}

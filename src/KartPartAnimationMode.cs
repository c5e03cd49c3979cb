// Where a kart part animates: in a race or in the garage.
public enum KartPartAnimationMode
{
	InGame,
	Garage,
}

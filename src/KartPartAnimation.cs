// Animation a kart part can play on request.
public enum KartPartAnimation
{
	CheerUp,
	Select,
}

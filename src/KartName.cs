// Kart (and chest theme / NPC) names; the value is the tile index in the 8-column kart atlases.
public enum KartName
{
	CarAdventure,
	CarArcher,
	CarBomber,
	CarDiving,
	CarDragon,
	CarElectric,
	CarDino,
	CarFire,
	CarFlying,
	CarSnow,
	CarUnicorn,
	CarNinja,
}

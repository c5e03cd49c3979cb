// Kart input buttons as recorded in ghosts: 0-7 are bits of the main input byte (ExtraByte and the two external-force flags among them, as the recorder reads them to know what follows), 8 and up are bits (value & 7) of the extra byte. The numbers are part of saved ghosts.
public enum InputButtonType
{
	Accelerate = 0,
	Drift = 1,
	Dash = 2,
	FuelBonus = 3,
	BoostBonus = 4,
	InnerExternalForce = 5,
	OuterExternalForce = 6,
	ExtraByte = 7,
	EnemyHit = 8,
	EnemyHitMedium = 9,
	EnemyHitHard = 10,
}

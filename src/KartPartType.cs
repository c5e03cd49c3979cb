// Kart part kinds; the first six are the garage tab ids and the index of a part inside a kart's icon block (kart * 6 + part). Body names the end part that carries the offroad sound.
public enum KartPartType
{
	Rear = 0,
	Front = 1,
	Cockpit = 2,
	Spoiler = 3,
	RearWheel = 4,
	FrontWheel = 5,
	Body = 6,
}

// The spoiler of a kart: a part that sits on the rear's spoiler helper.
public class KartSpoiler : KartPart
{
}

// Kind of track object (ObjectBase.type): triggers and the collectables a kart picks up.
public partial class ObjectBase
{
	public enum ObjectType
	{
		Trigger,
		Fuel1,
		Boost1,
	}
}

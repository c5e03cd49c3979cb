// How a track object is culled: whole object, visuals only, or simply switched.
public enum ObjectCullingType
{
	Full,
	Visual,
	Simple,
}

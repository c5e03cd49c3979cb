/// <summary>
/// Holds resource and asset path constants and builds per-world folder paths. The world number is
/// zero-padded to at least two digits, so skin 3 gives "Worlds/World03/" and 123 gives
/// "Worlds/World123/"; the subfolder methods append to that path.
/// </summary>
public static class Paths
{   
	public const string LOD_FOLDER = "Assets/VisualArt/Models/LODS/";
	public const string KARTPART_DATA = "KartParts/";
	public const string BOSSOBJECT_DATA = "Boss/";
    public const string OBJECTS_DATA = "Data/Objects";
    public const string TRACK_PARTS_DATA = "Data/Tracks";
    
    public static string GetSkinsPath()
    {
        return "Data/SkinDatas";
    }

	public static string GetSkinPath(int skin)
	{
        return "Worlds/World" + skin.ToString("D2") + "/";
    }

    public static string GetSkinPathScenery(int skin)
    {
        return GetSkinPath(skin) + "Scenery/";
    }

    public static string GetSkinPathObjects(int skin)
    {
        return GetSkinPath(skin) + "Objects/";
    }

    public static string GetSkinPathTracks(int skin)
    {
        return GetSkinPath(skin) + "Tracks/";
    }

    public static string GetSkinPathWalls(int skin)
    {
        return GetSkinPath(skin) + "Walls/";
    }

    /// <summary>
    /// The Base variants point at world 00, for example "Worlds/World00/Objects/".
    /// </summary>
    public static string GetSkinPathObjectsBase()
    {
        return GetSkinPathObjects(0);
    }

    public static string GetSkinPathTracksBase()
    {
        return GetSkinPathTracks(0);
    }

    public static string GetSkinPathWallsBase()
    {
        return GetSkinPathWalls(0);
    }
}

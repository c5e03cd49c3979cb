/// <summary>
/// The picture of a track (JPEG bytes), kept beside the track and sent with it when it is saved
/// on the server. A screenshot counts as true only when it holds an image, and one without an
/// image equals null, as no picture.
/// </summary>
public class TrackScreenshot
{
	public byte[] bytes;

	public static implicit operator bool(TrackScreenshot screenshot)
	{
		return (object)screenshot != null && screenshot.bytes != null && screenshot.bytes.Length > 0;
	}

	public static bool operator ==(TrackScreenshot x, TrackScreenshot y)
	{
		return (object)x == y || (!x && !y);
	}

	public static bool operator !=(TrackScreenshot x, TrackScreenshot y)
	{
		return !(x == y);
	}
}

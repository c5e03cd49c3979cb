/// <summary>
/// The picture of a track (JPEG bytes), kept beside the track and sent with it when it is saved
/// on the server. A screenshot counts as true only when it holds an image.
/// </summary>
public class TrackScreenshot
{
	public byte[] bytes;

	public static implicit operator bool(TrackScreenshot screenshot)
	{
		return screenshot != null && screenshot.bytes != null && screenshot.bytes.Length > 0;
	}
}

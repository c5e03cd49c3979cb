/// <summary>
/// Holds one race result to submit: its cup ID, track ID and GhostRecord.
/// </summary>
public class SendResultData
{
    public int cupId;
    public int trackId;
    public GhostRecord record;

    public SendResultData(int cupId, int trackId, GhostRecord record)
    {
        this.cupId = cupId;
        this.trackId = trackId;
        this.record = record;
    }
}

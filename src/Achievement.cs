public class Achievement
{
    public int id;
    public int status;
    public string name;

    //0 - locked, 1 - unlocked, 2 - collected
    public Achievement(int id, int status, string name)
    {
        this.id = id;
        this.status = status;
        this.name = name;
    }

    /// <summary>
    /// Sets the status of the achievement.
    /// </summary>
    /// <param name="newStatus">New status.</param>
    public void SetStatus(int newStatus)
    {
        status = newStatus;
    }
}

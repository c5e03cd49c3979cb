/*
 * Gathers all of the player's saved state into one serializable object: config, login, info, shop,
 * garage, modes, tutorial and Facebook friends, each created at construction. RefreshTimers
 * forwards one frame's elapsed time to slots, story mode and season, in that order.
 */
using System;

[Serializable]
public class GameData
{
    public GameConfig config = new GameConfig();

    public PlayerLogin login = new PlayerLogin();

    public GameVars gameVars = new GameVars();

    public PlayerInfo info = new PlayerInfo();

    public Products products = new Products();

    public ChestsShop chestsShop = new ChestsShop();

    public Pocket pocket = new Pocket();

    public TrophyRoom trophyRoom = new TrophyRoom();

    public StoryMode storyMode = new StoryMode();

    public Season season = new Season();

    public Slots slots = new Slots();

    public Garage garage = new Garage();

    public Tutorial tutorial = new Tutorial();

    public string lastPayload = string.Empty;

    public System.Collections.Generic.List<ManagerFacebook.User> fbFriends = new System.Collections.Generic.List<ManagerFacebook.User>();

    public GameData()
    {
    }

    public void RefreshTimers(float dt)
    {
        this.slots.RefreshTimers(dt);
        this.storyMode.RefreshTimers(dt);
        this.season.RefreshTimers(dt);
    }
}

/*
 * Carries a full player data reply: a result code plus one public field per area of player state.
 */
using System;
using UnityEngine;

[System.Serializable]
public class MsgReturnGetPlayerData
{
    /// <summary>
    /// Empty rather than null until a reply fills it.
    /// </summary>
    public string							Ret = string.Empty;
    public GameVars 						GameVars;
    public PlayerInfo 						PlayerInfo;
    public Pocket 							Pocket;
    public TrophyRoom 						TrophyRoom;
    public Garage							Garage;
    public StoryMode 						StoryMode;
    public Season 							Season;
    public Tutorial 						Tutorial;	
    public Slots							Slots;
    public Products 						Products;
    public ChestsShop 						ChestsShop;
}

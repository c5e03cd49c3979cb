/*
 * Declares reply classes marked [Serializable] with public fields and defaults. Each carries a Ret
 * string next to its own data, and only MsgReturnPlayerOpenChest adds behavior, a lookup over the
 * new items it holds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnOk
{
    /// <summary>
    /// Ret starts empty in every class here, so an unset result reads as an empty string rather
    /// than null.
    /// </summary>
    public string Ret = string.Empty;
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnCreateNewPlayer
{
    public string Ret = string.Empty;

    public string I = string.Empty;
    public string P = string.Empty;
    public string T = string.Empty;
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnSeasonLeagueUp
{
    [System.Serializable]
    public class Rewards
    {
        /// <summary>
        /// All reward numbers start at 0 and instantChests at an empty list, so an unfilled Rewards
        /// reads as zeros and no chests.
        /// </summary>
        public int league = 0;
        public int xpPlus = 0;
        public int tokens = 0;
        public List<Chest> instantChests = new List<Chest>();
    }
    public string Ret = string.Empty;
    /// <summary>
    /// Created up front, so LeagueRewards is not null until something assigns it.
    /// </summary>
    public Rewards LeagueRewards = new Rewards();
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnSaveTrack
{
    public string Ret = string.Empty;
    /// <summary>
    /// Defaults to -1 rather than 0, so an unset id can be told apart from id 0; the other -1
    /// defaults below work the same way.
    /// </summary>
    public int TrackId = -1;
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnListTracks
{
    public string Ret = string.Empty;
    /// <summary>
    /// tracks and cupResults have no initializer and stay null until filled.
    /// </summary>
    public List<TrackEntity> tracks;
    public int page = -1;
    public int count = -1;
    public int total = -1;
    public List<Cup.Results> cupResults;
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnGetTrackData
{
    public string Ret = string.Empty;
    public int TrackId = -1;
    public string TrackData = string.Empty;
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnGetTrackScreenshot
{
    public string Ret = string.Empty;
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnSendRaceResults
{
    public string Ret = string.Empty;

    public string RaceId = string.Empty;
    public int XP = -1;
    public int Place = -1;
    public int PersonalRecord = -1;
    /// <summary>
    /// AskForVote defaults to 0 while the other ints here default to -1.
    /// </summary>
    public int AskForVote = 0;
    /// <summary>
    /// StoryResult and NewChest stay null unless the reply fills them.
    /// </summary>
    public StoryResult StoryResult = null;
    public Chest NewChest = null;
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnRetrieveRaceResults
{
    public string Ret = string.Empty;
    public string payload = string.Empty;
    /// <summary>
    /// results has no initializer and stays null until filled.
    /// </summary>
    public List<RaceResults> results;
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnPlayerSaveGarage
{
    public string Ret = string.Empty;

    /// <summary>
    /// CarId defaults to the string "0", not to an empty string.
    /// </summary>
    public string CarId = "0";
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnPlayerOpenChest
{
    public string Ret = string.Empty;

    public string ChestId = string.Empty;
    public string NewCarId = string.Empty;
    public int NewTickets = -1;
    /// <summary>
    /// No initializer: NewItems is null unless filled, and GetItemId iterates it directly.
    /// </summary>
    public List<NewItemData> NewItems;
    public int AskEquipAll = 0;

    /// <summary>
    /// Scans NewItems in order and returns the first hit. A Part whose part equals partType gives
    /// NewPart.id, and any Color entry gives NewColor.id whatever partType is. E.g. items [Color
    /// c1, Part wheel w2] asked for "wheel" return c1.
    /// </summary>
    public string GetItemId( string partType )
    {
        foreach( NewItemData itemData in NewItems )
        {
            if( itemData.ItemType == "Part" && itemData.NewPart.part == partType )
            {
                return itemData.NewPart.id;
            }
            if( itemData.ItemType == "Color" )
            {
                return itemData.NewColor.id;
            }
        }
        // Returned when no item matches, including for an empty list.
        return "0";
    }
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnPlayerUseCauldron
{
    public string Ret = string.Empty;

    public string ItemType = string.Empty;
    public KartPartStats NewPart;
    public KartColor NewColor;
    public int MagicLeft = 0;
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnPlayerUnlockWorld
{
    /// <summary>
    /// Several replies carry only Ret.
    /// </summary>
    public string Ret = string.Empty;
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnTutorialSetValue
{
    public string Ret = string.Empty;
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnPlayerSendRating
{
    public string Ret = string.Empty;
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnReportTrackError
{
    public string Ret = string.Empty;
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnReportGhostError
{
    public string Ret = string.Empty;
}

//-------------------------------------------------------------------------------------------------
[System.Serializable]
public class MsgReturnEndedCupDone
{
    public string Ret = string.Empty;
}

/// <summary>
/// Same Ret-only shape as the classes above.
/// </summary>
[System.Serializable]
public class MsgReturnEndedSeasonDone
{
    public string Ret = string.Empty;
}

[System.Serializable]
public class MsgReturnPlayerRefillLives
{
    public string Ret = string.Empty;
}

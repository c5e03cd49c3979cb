/*
 * Bundles star counts, a trophy and a story NPC list into one serializable result record.
 */
using System.Collections.Generic;
using UnityEngine;
using LineCommands;
using SA.CrossPlatform.UI;
using System;

[Serializable]
public class StoryResult
{
    public int StarsNow; // зарабатываемые сейчас
    public int StarsAll; // заработанные ранее
    public TrophyRoom.Trophy NewTrophy;
    public List<StoryMode.StoryNPC> StoryNPCs;
}
